/*
 * Snaps to the nearest curve point on press. Each move then searches for a 3D-weighted closest
 * point, starting from the current arc length with angle weight K, so every result depends on the
 * previous one.
 */
namespace Curves.Dragging
{
	public class Closest3DPointDragger : Curves.Dragging.ICurveDragger
	{
		private const float K = 1; //angle weighting factor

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
			if (theCurve != null && thePoint != null)
				thePoint = theCurve.GetClosest3DPoint(x,y,thePoint.ArcLength,K);
			else
				thePoint = null;
		}
		public void endDrag(float x, float y)
		{
			// Release applies one last move and keeps the point.
			drag(x,y);
		}
		public void reset()
		{

			thePoint = null;
		}
	}
}
