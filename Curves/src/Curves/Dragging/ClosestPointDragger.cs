/*
 * Press, move and release each snap independently to the curve point nearest the mouse, with no
 * memory between events. reset does nothing, so the last point stays readable after release.
 */
namespace Curves.Dragging
{
	public class ClosestPointDragger : Curves.Dragging.ICurveDragger
	{
		private Curve theCurve;
		public Curve Curve{get{return theCurve;} set{theCurve = value;}}

		private Point thePoint;
		public Point CurrentPoint{get{return thePoint;}}

		public void beginDrag(float x, float y)
		{
			if (theCurve != null)
				thePoint = theCurve.GetClosestPoint(x,y);
			else
				thePoint = null;
		}
		public void drag(float x, float y)
		{
			if (theCurve != null)
				thePoint = theCurve.GetClosestPoint(x,y);
			else
				thePoint = null;
		}
		public void endDrag(float x, float y)
		{
			if (theCurve != null)
				thePoint = theCurve.GetClosestPoint(x,y);
			else
				thePoint = null;
		}
		public void reset()
		{
		}
	}
}
