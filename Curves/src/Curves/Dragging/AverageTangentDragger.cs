/*
 * Moves a point along the curve by the mouse's travel distance at each move. It steps forward or
 * backward in arc length, whichever way the curve's tangent better matches the mouse motion.
 * beginDrag must run first to set the start point.
 */
namespace Curves.Dragging
{
	public class AverageTangentDragger : Curves.Dragging.ICurveDragger
	{
		private Curve theCurve;
		public Curve Curve{get{return theCurve;} set{theCurve = value;}}

		private Point currentLocation;  //current location is always on the curve
		public Point CurrentPoint{get{return currentLocation;}}

		private Vector mousePoint; //last mouse point


		public void beginDrag(float x, float y)
		{
			if (theCurve != null)
			{
				currentLocation = theCurve.GetClosestPoint(x,y);
				mousePoint = new Vector(x,y);
			}
		}
		public void drag(float x, float y)
		{
			if (theCurve != null && mousePoint != null)
			{
				
				Vector newMousePoint = new Vector(x,y);
				Vector direction = newMousePoint-mousePoint;
				float length = direction.Length;

				Point aplus = new Point(currentLocation);
				Point aminus = new Point(currentLocation);

				aplus.ArcLength+=length;
				aminus.ArcLength-=length;

				// The tangent is averaged over the arc just ahead and just behind; negating tMinus
				// makes it point backward, toward aminus.
				Vector tPlus = Point.arcLengthAverageTangent(currentLocation,aplus).Normalized;
				Vector tMinus = Point.arcLengthAverageTangent(aminus,currentLocation).Normalized;
				tMinus*=-1;

				// Example: a motion of (3,4) with tPlus (1,0) and flipped tMinus (-1,0) gives dot
				// products 3 and -3, so the point steps 5 forward; a tie steps backward.
				if (direction*tMinus<direction*tPlus)
				{
					currentLocation = aplus;
				}
				else
				{
					currentLocation = aminus;
				}
				this.mousePoint = newMousePoint;
			}
		}
		/// <summary>
		/// Release clears the point, so CurrentPoint is null once a drag ends.
		/// </summary>
		public void endDrag(float x, float y)
		{
			reset();
		}
		public void reset()
		{

			currentLocation = null;
			mousePoint = null;
		}
	}
}
