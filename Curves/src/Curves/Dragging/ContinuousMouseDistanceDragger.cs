/*
 * Moves a point along the curve by the distance the mouse travels, rather than following where the
 * mouse is. The first move after a press snaps to the nearest curve point and takes the direction
 * from whether arc length grew. Each later move adds the mouse distance times that sign, and the
 * sign reverses whenever the mouse turns back.
 */
namespace Curves.Dragging
{
	public class ContinuousMouseDistanceDragger : Curves.Dragging.ICurveDragger
	{
		private Curve theCurve;
		public Curve Curve{get{return theCurve;} set{theCurve = value;}}

		private Point curveLocation;  //current location is always on the curve
		public Point CurrentPoint{get{return curveLocation;}}

		private float sign = 1;
		private bool computeDirection = true;

		private Vector mousePoint; //last mouse point
		private Vector direction;	//last mouse direction

		private static float GAIN = 1;
		
		public void beginDrag(float x, float y)
		{
			if (theCurve != null)
			{
				curveLocation = theCurve.GetClosestPoint(x,y);
				mousePoint = new Vector(x,y);
			}
		}
		public void drag(float x, float y)
		{
			if (theCurve != null && mousePoint != null)
			{
				Vector newMousePoint = new Vector(x,y);
				Vector direction = newMousePoint-mousePoint;
				// Only reset, which endDrag calls, sets this flag true again.
				if (computeDirection)
				{
					computeDirection = false;
					this.direction = direction;

					Point cp2 = theCurve.GetClosestPoint(x,y);
					if (cp2.ArcLength-curveLocation.ArcLength<0) 
						sign = -1; 
					else
						sign = 1;

					curveLocation = cp2;


				}
				else
				{
					// A product of zero or less counts as a reversal, so a right-angle turn or a
					// zero-length move also flips the sign.
					if (this.direction*direction <= 0) 
						sign *= -1;
					

					float increment = direction.Length*sign*GAIN;

					curveLocation.ArcLength += increment;

				}
				this.direction = direction;
				this.mousePoint = newMousePoint;
			}
		}
		public void endDrag(float x, float y)
		{
			reset();
		}
		public void reset()
		{

			curveLocation = null;
			mousePoint = null;
			computeDirection = true;
		}
	}
}
