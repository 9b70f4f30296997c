/*
 * Changes the value of the point grabbed on press using horizontal mouse motion, while vertical
 * motion sets the step size k. A move with positive Y multiplies k by 0.9, down to 0.01, and a
 * move with negative Y divides it by 0.9, up to 100. Release restores k to 0.5.
 */
using System;

namespace Curves.Dragging
{
	public class OrthoZoomDragger : Curves.Dragging.ICurveDragger
	{
		private const float SCALING_FACTOR = 0.9f;
		private const float SCALING_PARAM_DEFAULT = 0.5f;
		private const float SCALING_PARAM_MAX = 100f;
		private const float SCALING_PARAM_MIN = 0.01f;
		private Curve theCurve;
		private Point thePoint;
		private Vector mousePoint; //last mouse point
		private float k=SCALING_PARAM_DEFAULT;

		public Curve Curve{get{return theCurve;} set{theCurve = value;}}
		public void beginDrag(float x, float y)
		{
			if (theCurve != null)
			{
				thePoint = theCurve.GetClosestPoint(x,y);
				mousePoint = new Vector(x,y);
			}
			else
				thePoint = null;
		}
	
		public void drag(float x, float y)
		{
			if (theCurve != null && mousePoint != null)
			{
				Vector newMousePoint = new Vector(x,y);
				Vector direction = newMousePoint-mousePoint;

				if (direction.Y>0)
				{
					k=System.Math.Max(k*SCALING_FACTOR,SCALING_PARAM_MIN);
				}
				else if (direction.Y<0)
				{
					k=System.Math.Min(k/SCALING_FACTOR,SCALING_PARAM_MAX);
				}

				// k changes before use: from 0.5, a move of (10,3) makes k 0.45 and adds 4.5. The
				// scaling is per event, not per pixel.
				thePoint.Value += k*direction.X;

				this.mousePoint = newMousePoint;
			}
		}
		public void endDrag(float x, float y)
		{
			reset();
		}
		public void reset()
		{

			mousePoint = null;
			thePoint = null;
			k=SCALING_PARAM_DEFAULT;
		}

		public Point CurrentPoint
		{
			get{return thePoint;}
		}
	}
}
