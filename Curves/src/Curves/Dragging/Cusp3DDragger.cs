/*
 * Tracks a point along a curve that may fold back on itself by searching vertex segments forward
 * and backward from the current index and keeping the lowest 3D-weighted error. The first move
 * uses a plain closest-3D-point query. After that, the direction of the last step adds a KD
 * penalty to the opposite side, so the point tends to keep its course. Setting the curve clears
 * both remembered points.
 */
using System;

namespace Curves.Dragging
{
	public class Cusp3DDragger : Curves.Dragging.ICurveDragger
	{
		private const float K=0.2f; //angle weighting factor
		private const float K0=0.2f;
		private const float KD=2f;

		private Curve theCurve;
		public Curve Curve
		{
			get{return theCurve;}
			set
			{
				theCurve = value;
				thePoint=null;
				prevPoint=null;
			}
		}


		private Point thePoint;
		private Point prevPoint;
		public Point CurrentPoint{get{return thePoint;}}
		public void beginDrag(float x, float y)
		{
			if (theCurve != null)
			{
				thePoint = theCurve.GetClosestPoint(x,y);
				prevPoint = null;
			}
			else
				thePoint = null;
		}

		private float kforward;
		private float kback;

		private float kdforward; //additionnal penalty for forward changes (especially for cusp editing)
		private float kdback;
		public void drag(float x, float y)
		{
			if (theCurve != null && thePoint != null)
			{
				if (prevPoint==null)
				{
					prevPoint = thePoint;
					thePoint = theCurve.GetClosest3DPoint(x,y,thePoint.ArcLength,K0);
				}
				else
				{
					// If arc length is unchanged, the weights keep the values from the previous
					// call, which are zero on a new instance; with zero weight, both cutoffs hold
					// while minError is positive.
					if (thePoint.ArcLength>prevPoint.ArcLength)
					{
						kforward=K0;
						kback=K0;
						kdforward=0;
						kdback=KD;
					}
					else
					if (thePoint.ArcLength<prevPoint.ArcLength)
					{
						kforward=K0;
						kback=K0;
						kdforward=KD;
						kdback=0;
					}

					float minError = float.MaxValue;
					Point minPoint = new Point(theCurve);
					float error;
					Point p;

					float pointArcLength  = thePoint.ArcLength;
					Point v = new Point(theCurve);
					Point w = new Point(theCurve);

					// Example: Index 3.4 searches the point-to-vertex-4 piece, then [4,5], [5,6]
					// onward; backward it searches [3, point], then [2,3], [1,2], down to vertex
					// 0.
					int index = (int)Math.Floor(thePoint.Index)+1;
					w.Index = index;
					minPoint.Index = theCurve.GetClosest3DPointToLine(x,y,pointArcLength,thePoint,w,kforward,out minError).Index;
					minError += kdforward;

					
					v.Index=w.Index;
					w.Index+=1;


					// Stops once the weighted arc-length gap reaches the best error so far, or at
					// the last vertex.
					while (kforward*System.Math.Abs(v.ArcLength-pointArcLength)<minError && w.Index<theCurve.VerticesCount())
					{
						p = theCurve.GetClosest3DPointToLine(x,y,pointArcLength,v,w,kforward,out error);
						error += kdforward;
						if (error < minError)
						{
							minError = error;
							minPoint.Index = p.Index;
						}

						v.Index=w.Index;
						w.Index +=1;
					}

					index = (int)Math.Floor(thePoint.Index);

					v.Index = index;

					p = theCurve.GetClosest3DPointToLine(x,y,pointArcLength,v,thePoint,kback,out error);
					error += kdback;
					if (error < minError)
					{
						minError = error;
						minPoint.Index = p.Index;
					}
					
					w.Index=v.Index;
					v.Index-=1;

					while (kback*System.Math.Abs(w.ArcLength-pointArcLength)<minError && v.Index>=0)
					{						
						p = theCurve.GetClosest3DPointToLine(x,y,pointArcLength,v,w,kback,out error);
						error += kdback;
						if (error < minError)
						{
							minError = error;
							minPoint.Index = p.Index;
						}

						w.Index=v.Index;
						v.Index-=1;
					}

				
					prevPoint = thePoint;
					thePoint = minPoint;
				}
			}
			else
			{
				thePoint = null;
				prevPoint = null;
			}
		}
		public void endDrag(float x, float y)
		{
		}
		public void reset()
		{

			thePoint = null;
			prevPoint = null;
		}
	}
}
