/*
 * Draws debug overlays of motion extracted from video on top of a frame. The layers are a dimming
 * layer, the working bitmap and keypoints, incoming and outgoing matches with motion lines, an
 * optical-flow grid, fading trajectories for markers and the mouse, and a displacement scatter
 * plot. Paint drives all of them; each layer reads the extractor's per-frame data and is skipped
 * when its opacity is zero. With relativeMotions on, the per-frame global motion is removed, so
 * lines show motion relative to the background. Part of the opacity settings persists through the
 * compact serializer.
 */
using System;
using System.Drawing;

using System.Drawing.Imaging;

namespace VideoMotion.SIFTFlow
{
	[Serializable()]
	internal class SIFTFlowRenderer : CompactSerialization.ICompactSerializable
	{
		/// <summary>
		/// Opacities are fractions in 0..1 that become alpha through (int)(opacity*255);
		/// Color.FromArgb rejects alpha outside 0..255.
		/// </summary>
		internal float videoOpacity;
		internal float workingBitmapOpacity;
		internal float keypointOpacity;
		internal float outgoingMatchesOpacity;
		internal float incomingMatchesOpacity;
		internal float flowArrowsOpacity;
		/// <summary>
		/// Multiplied by the keypoint or match opacity to give the alpha of oriented border
		/// rectangles.
		/// </summary>
		internal float boundsOpacity;
        /// <summary>
        /// Multiplied by match opacity for the lines joining matched keypoints.
        /// </summary>
        internal float arrowsOpacity;

        /// <summary>
        /// When true, match lines, flow vectors and trajectories are drawn after removing the
        /// extractor's global motion for the frame.
        /// </summary>
        internal bool relativeMotions;

		internal float trajectoryOpacity;
        internal float speedPlotOpacity;
        /// <summary>
        /// Fraction of the frame count a trajectory reaches each way: 0.3 of 100 frames gives 30.
        /// </summary>
        internal float trajectoryVisibility;

		/// <summary>
		/// Supplies frame count, features, matches, global motions and flow lookups; Paint reads it
		/// first, so it must be set.
		/// </summary>
		internal SIFTFlowExtractor source;

		/// <summary>
		/// Sets every display field to its default; Deserialize calls it first so fields absent
		/// from the stream get these values.
		/// </summary>
		protected void InitMembers()
		{
			videoOpacity = 0.6f;
			workingBitmapOpacity = 0;
			keypointOpacity = 0;
			outgoingMatchesOpacity = 0.5f;
			incomingMatchesOpacity = 0.0f;
			flowArrowsOpacity=0;
			boundsOpacity = 0;
            arrowsOpacity = 1.0f;

            relativeMotions = false;

			trajectoryOpacity = 0.0f;
            speedPlotOpacity =0;
            trajectoryVisibility = 0.3f;

		}

		public SIFTFlowRenderer(SIFTFlowExtractor source)
		{
			this.source = source;
			InitMembers();
		}

		/// <summary>
		/// mousePos and each marker are in the same pixel space as bounds; marker_frames is read in
		/// parallel with markers and needs at least as many entries.
		/// </summary>
		public void Paint(Graphics g, float frame, RectangleF bounds,Point mousePos, Point[] markers, float[] marker_frames)
		{
			if (!source.ShowDebugInfo) return; //disabled

			// Rounds the fractional frame to the nearest integer; a frame outside 0..frameCount-1
			// draws nothing.
			int ff = (int)System.Math.Round(frame);
			if (ff<0 || ff>source.GetFrameCount()-1) return; //out of scope

			//dim video
			if (videoOpacity<1.0f)
			{
				// Lays black over the frame with alpha (1-videoOpacity)*255; the default of 0.6
				// gives 102.
				Brush eraseBrush = new SolidBrush(Color.FromArgb((int)((1.0f-videoOpacity)*255),Color.Black));
				g.FillRectangle(eraseBrush,bounds);
				eraseBrush.Dispose();
			}

				//paint temporary working feature data for the given frame
			if (source.features!=null)
			{
				// Features may be missing for a given frame, so each entry is checked.
				if (source.features[ff]!=null) paintBitmap(g,source.features[ff].usedBitmap,bounds,workingBitmapOpacity);
				if (source.features[ff]!=null) paintKeypoints(g,source.features[ff].keypoints,source.features[ff].framebounds,bounds,Color.Blue,keypointOpacity,keypointOpacity*boundsOpacity);
			}

            // Outgoing matches (matches[ff]) use this frame's global motion and incoming ones
            // (matches[ff-1]) the previous frame's. Both stay zero unless relativeMotions is on
            // and the array reaches that index.
            PointF globalmotion = new PointF(0, 0);
            if (relativeMotions && source.globalmotions != null && source.globalmotions.Length > ff)
            {
		
                globalmotion = source.globalmotions[ff];
            }

            PointF globalmotion_prev = new PointF(0, 0);
            if (relativeMotions && source.globalmotions != null && ff>0 && source.globalmotions.Length > (ff-1))
            {

                globalmotion_prev = source.globalmotions[ff-1];
            }
			//paint the extracted matches

			if (ff>0)
			if (source.matches[ff-1]!=null)
			{
				if (incomingMatchesOpacity > 0)
				{
					Color color = Color.Orange;
					paintKeypoints(g,source.matches[ff-1].from,source.matches[ff-1].framebounds,bounds,color,incomingMatchesOpacity,incomingMatchesOpacity*boundsOpacity);

                    if ((ff > 0) && (source.matches[ff - 1] != null))
                    {
                        paintKeypointMotions(g, source.matches[ff - 1].from, source.matches[ff - 1].to, globalmotion_prev, source.matches[ff - 1].framebounds, bounds, color, incomingMatchesOpacity * arrowsOpacity);
                    }
				}
			}

			if (ff<source.GetFrameCount()-1)
			if (source.matches[ff]!=null)
			{
				if (outgoingMatchesOpacity > 0)
				{
					Color color = Color.Red;
					paintKeypoints(g,source.matches[ff].from,source.matches[ff].framebounds,bounds,color,outgoingMatchesOpacity,outgoingMatchesOpacity*boundsOpacity);
                    if ((ff < source.GetFrameCount() - 1) && (source.matches[ff] != null))
                    {
                        paintKeypointMotions(g, source.matches[ff].from, source.matches[ff].to, globalmotion, source.matches[ff].framebounds, bounds, color, outgoingMatchesOpacity * arrowsOpacity);
                    }
				}
			}

            // 8 cells subdivided by 4 gives a 32 by 32 sample grid.
            paintOpticalFlow(g, bounds, ff, 8, 4, Color.LightGreen, flowArrowsOpacity);
            // Marker trajectories start at each marker's own frame and get no handles; only their
            // circle uses the full trajectoryOpacity.
            for (int i = 0; i < markers.Length; i++)
			{
                paintTrajectory(g, bounds, marker_frames[i], ff, markers[i], (int)(source.GetFrameCount()*trajectoryVisibility), Color.White, Color.White, Color.White, 0, trajectoryOpacity * 0.25f, trajectoryOpacity);
			}
			// The mouse trajectory starts at the current frame with size-1 handles and is drawn
			// only while the cursor is inside bounds.
			if (bounds.Contains(mousePos))
                paintTrajectory(g, bounds, ff, ff, mousePos,(int)(source.GetFrameCount()*trajectoryVisibility), Color.LightGreen, Color.Red, Color.White, 1, trajectoryOpacity, trajectoryOpacity);

            paintSpeedPlot(g, bounds, ff, Color.Red, speedPlotOpacity);
		}

		#region Private methods

		private void paintBitmap(Graphics g, Bitmap im, RectangleF bounds, float opacity)
		{
			if (im==null || opacity==0) return;
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
 
			// Rounds the destination to whole pixels; nearest-neighbour sampling keeps scaled
			// pixels as sharp blocks.
			Rectangle dest = new Rectangle((int)System.Math.Round(bounds.X),(int)System.Math.Round(bounds.Y),(int)System.Math.Round(bounds.Width),(int)System.Math.Round(bounds.Height));
			// Matrix33 scales alpha. The matrix and attributes are static, so each call overwrites
			// the previous call's value, and the initializer's 0.5 is replaced before every draw.
			alphaMatrix.Matrix33 = opacity;
			imgAttributes.SetColorMatrix(alphaMatrix);
			g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
			g.DrawImage(im,dest,0,0,im.Width,im.Height,GraphicsUnit.Pixel,imgAttributes);

		}

		private static ImageAttributes imgAttributes = new System.Drawing.Imaging.ImageAttributes();
		private static ColorMatrix alphaMatrix = new ColorMatrix(new float[][]
			{
				new float[]{1,0,0,0,0},new float[]{0,1,0,0,0},new float[]{0,0,1,0,0},
				new float[]{0,0,0,0.5f,0},new float[]{0,0,0,0,1}
			});

		/// <summary>
		/// Copies each keypoint into one reused KPointGeom and maps it from srcBounds to destBounds
		/// before drawing.
		/// </summary>
		private void paintKeypoints(Graphics g, KPoint[] keypoints, RectangleF srcBounds, RectangleF destBounds, Color color, float centerOpacity, float borderOpacity)
		{
			if (keypoints == null) return;
			if (centerOpacity == 0 && borderOpacity == 0) return;

		
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			Pen pen = new Pen(Color.FromArgb((int)(borderOpacity*255),color),1.0f);
			Brush brush = new SolidBrush(Color.FromArgb((int)(centerOpacity*255),color));

			KPointGeom kp = new KPointGeom(0,0,0,0,0);

			for (int i=0;i<keypoints.Length;i++)
			{
				kp.Set(keypoints[i]);
				
				kp.Transform(srcBounds, destBounds);

				if (centerOpacity>0) paintKeypointCenter(g,kp,brush);
				if (borderOpacity>0)
				{
					// Only KPointGeom entries carry scale and orientation, so only they get a
					// border.
					if (keypoints[i] is KPointGeom)
						paintKeypointBorder(g,kp,pen);
				}

			}
			pen.Dispose();
			brush.Dispose();
		}

        /// <summary>
        /// keypoints and keypoints2 pair by index, so keypoints2 must be at least as long. bgMotion
        /// is removed from the destination in source coordinates: from (10,10) to (14,10) with
        /// bgMotion (3,0) draws to (11,10).
        /// </summary>
        private void paintKeypointMotions(Graphics g, KPoint[] keypoints, KPoint[] keypoints2, PointF bgMotion, RectangleF srcBounds, RectangleF destBounds, Color color, float opacity)
		{
			if (keypoints == null || keypoints2==null) return;
			if (opacity == 0) return;
					
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			Pen pen = new Pen(Color.FromArgb((int)(opacity*255),color),2.0f);

			KPointGeom kp = new KPointGeom(0,0,0,0,0);
            KPointGeom kp2 = new KPointGeom(0, 0, 0, 0, 0);
            for (int i = 0; i < keypoints.Length; i++)
            {
                kp.Set(keypoints[i]);
                kp2.Set(keypoints2[i]);

                kp2.X -= bgMotion.X;
                kp2.Y -= bgMotion.Y;

                kp.Transform(srcBounds, destBounds);
                kp2.Transform(srcBounds, destBounds);

                paintKeypointMotion(g, kp, kp2, pen);
		
            }
			pen.Dispose();
		}

		private void paintKeypointCenter(Graphics g, KPoint kp, Brush brush)
		{
			// Appends the translation, so the 5-pixel square spans -2..+2 around the point.
			// ResetTransform sets identity rather than restoring any earlier transform.
			g.TranslateTransform(kp.X,kp.Y,System.Drawing.Drawing2D.MatrixOrder.Append);
			g.FillRectangle(brush,-2,-2,5,5);
			g.ResetTransform();
		}

		private void paintKeypointBorder(Graphics g, KPointGeom kp, Pen pen)
		{
			float width = kp.ScaleX*4.5f;
			float height = kp.ScaleY*4.5f;
			// Rotating before the appended translation turns the box about the keypoint itself;
			// orientation is in radians, and the box is 4.5 times the scale.
			g.RotateTransform((float)(kp.Orientation*180/System.Math.PI));
			g.TranslateTransform(kp.X,kp.Y,System.Drawing.Drawing2D.MatrixOrder.Append);
			g.DrawRectangle(pen,-width/2,-height/2,width,height);
			g.ResetTransform();
		}

		private void paintKeypointMotion(Graphics g, KPoint kp, KPoint kp2, Pen pen)
		{
			g.DrawLine(pen,kp.X,kp.Y,kp2.X,kp2.Y);
		}

		/// <summary>
		/// Cells on every subResolution-th row and column get the full pen and a small box; the
		/// rest get a pen at 40% opacity.
		/// </summary>
		private void paintOpticalFlow(Graphics g, RectangleF destBounds, int frame, int resolution,int subResolution, Color color, float opacity)
		{
			if (opacity == 0) return;

			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			Pen pen = new Pen(Color.FromArgb((int)(opacity*255),color),2.0f);
			Pen pen2 = new Pen(Color.FromArgb((int)(opacity*255*0.4),color),2.0f);

            PointF globalmotion = new PointF(0, 0);
            if (relativeMotions && source.globalmotions != null && source.globalmotions.Length > frame)
            {

                globalmotion = source.globalmotions[frame];
            }
		
			int width = resolution*subResolution;
			int height = resolution*subResolution;

			KPoint p1 = new KPoint();
			KPoint p2 = new KPoint();

			for (int i=0;i<width;i++)
			{
				for (int j=0;j<height;j++)
				{
					//display flow vector at (x,y)
					float x = i/((float)width-1);
					// i/(width-1) and j/(height-1) place samples on 0..1 inclusive: with 32
					// samples, index 31 gives 1.0.
					float y = j/((float)height-1);
					float fx,fy;

                    // Skips points where GetFlow reports no flow.
                    if (source.GetFlow(frame, x, y, 1, out fx, out fy))
                    {

                        fx = fx - globalmotion.X;
                        fy = fy - globalmotion.Y;

                        p1.X = x;
                        p1.Y = y;

                        p2.X = x + fx;
                        p2.Y = y + fy;

                        p1.Transform(SIFTFlowExtractor.normalizedBounds, destBounds);
                        p2.Transform(SIFTFlowExtractor.normalizedBounds, destBounds);
                        if (j % subResolution == 0 && i % subResolution == 0)
                        {
                            g.DrawLine(pen, p1.X, p1.Y, p2.X, p2.Y);
                            g.DrawRectangle(pen, p1.X - 1, p1.Y - 1, 2, 2);
                        }
                        else
                        {
                            g.DrawLine(pen2, p1.X, p1.Y, p2.X, p2.Y);
                        }
                    }

				}
			}
			pen.Dispose();
			pen2.Dispose();

		}

        private void paintSpeedPlot(Graphics g, RectangleF bounds, int ff, Color color, float opacity)
        {
            if (opacity == 0) return;

            // Scatter plot of the per-match displacement for frame ff, centred in bounds.
            Brush speedBrush = new SolidBrush(Color.FromArgb((int)(opacity * 0.3f * 255), color));
            Pen axePen = new Pen(Color.FromArgb((int)(opacity * 0.5f * 255), Color.Black), 1.0f);

            Brush bgBrush = new SolidBrush(Color.FromArgb((int)(opacity * 255), Color.White));

            // The background and axes are drawn even when frame ff has no matches.
            g.FillRectangle(bgBrush, bounds);
            //x-axe
            g.DrawLine(axePen, bounds.X, bounds.Y + bounds.Height/2, bounds.X + bounds.Width, bounds.Y + bounds.Height/2);

            //y-axe
            g.DrawLine(axePen, bounds.X + bounds.Width / 2, bounds.Y, bounds.X + bounds.Width/2, bounds.Y + bounds.Height);

            if (ff < source.GetFrameCount() - 1) if (source.matches[ff] != null)
                {

                    float maxDX = float.MinValue;
                    float minDX = float.MaxValue;
                    float maxDY = float.MinValue;
                    float minDY = float.MaxValue;
                    float dx, dy;

                    if (source.matches[ff] != null) for (int i = 0; i < source.matches[ff].to.Length; i++)
                    {
                        dx = (source.matches[ff].to[i].X - source.matches[ff].from[i].X);

                        if (dx > maxDX) maxDX = dx;
                        if (dx < minDX) minDX = dx;

                        dy=(source.matches[ff].to[i].Y - source.matches[ff].from[i].Y);

                        if (dy > maxDY) maxDY = dy;
                        if (dy < minDY) minDY = dy;

                    }

                    float gain = 1000000;
                    // The largest displacement, doubled for both sides of centre and padded by
                    // 20%, sets the extent. Example: a largest |dx| of 0.05 gives 0.12, and a
                    // width of 240 makes gain 2000, so dx 0.05 lands 100 pixels right of centre.
                    float max_full_width = System.Math.Max(System.Math.Abs(maxDX), System.Math.Abs(minDX)) * 2 * 1.2f;
                    float max_full_height = System.Math.Max(System.Math.Abs(maxDY), System.Math.Abs(minDY)) * 2 * 1.2f;
                    // One gain serves both axes, so the tighter fit wins; all-zero displacements
                    // leave gain at 1000000 and every dot at the centre.
                    if (max_full_width * gain > bounds.Width) gain = bounds.Width / max_full_width;
                    if (max_full_height * gain > bounds.Height) gain = bounds.Height / max_full_height;
                        

                    if (source.matches[ff] != null) for (int i = 0; i < source.matches[ff].to.Length; i++)
                    {
                        dx = (source.matches[ff].to[i].X - source.matches[ff].from[i].X);
                        dy = (source.matches[ff].to[i].Y - source.matches[ff].from[i].Y);

                        float xgain = bounds.X + bounds.Width / 2 + dx*gain;
                        float ygain = bounds.Y + bounds.Height / 2 + dy*gain;
                        g.FillRectangle(speedBrush, xgain-2, ygain-2, 5, 5);
                    }


                }
            speedBrush.Dispose();
            axePen.Dispose();
            bgBrush.Dispose();
        }
		/// <summary>
		/// ff is the frame where point0 sits and ff_current the frame that gets the circle;
		/// visibility must be positive because it divides the fade.
		/// </summary>
		private void paintTrajectory(Graphics g, RectangleF destBounds, 
			float ff, float ff_current, PointF point0,
			int visibility, Color color, Color backColor, Color cursorColor, int controlpoint_size, float opacity, float markeropacity)
		{
			int f = (int)System.Math.Round(ff);
			int f_current = (int)System.Math.Round(ff_current);

            KPoint current_point = new KPoint();
			if (opacity == 0) return;
			// (0,0) is treated as no point.
			if (point0.X == 0 && point0.Y == 0) return;
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

			KPoint p0 = new KPoint();
			KPoint p1 = new KPoint();
			KPoint p2 = new KPoint();
			
			//transform p0 to normalized coordinates
			p0.X = point0.X;
			p0.Y = point0.Y;
			// Converts point0 from pixel space to the extractor's normalized coordinates, where
			// flow is looked up.
			p0.Transform(destBounds, SIFTFlowExtractor.normalizedBounds);
			//track forward
			float dx,dy;
			float x = p0.X;
			float y = p0.Y;
            // Follows +1 flow from frame f, accumulating position; a frame without flow draws
            // nothing and leaves the position unchanged.
            for (int i = f; i <= System.Math.Min(f + visibility, source.GetFrameCount() - 1); i++)
            {
                PointF globalmotion = new PointF(0, 0);
                if (relativeMotions && source.globalmotions != null && source.globalmotions.Length > i)
                {
                    globalmotion = source.globalmotions[i];
                }
				if (source.GetFlow(i,x,y,+1,out dx, out dy))
				{

					// Alpha fades as opacity*sqrt(1-steps/visibility): with visibility 30, a point
					// 15 steps out gets about 0.71 of the opacity.
					Pen pen = new Pen(Color.FromArgb((int)(opacity*System.Math.Sqrt(1-(i-f)/((float)visibility))*255),color),2.0f);

                    dx = dx - globalmotion.X;
                    dy = dy - globalmotion.Y;
	
					p1.X = x;
					p1.Y = y;

					p2.X = x + dx;
					p2.Y = y + dy;

					p1.Transform(SIFTFlowExtractor.normalizedBounds, destBounds);
					p2.Transform(SIFTFlowExtractor.normalizedBounds, destBounds);

					g.DrawLine(pen,p1.X,p1.Y,p2.X,p2.Y);

					if (controlpoint_size > 0)
						g.DrawRectangle(pen,p1.X-controlpoint_size,p1.Y-controlpoint_size,controlpoint_size*2,controlpoint_size*2);
					pen.Dispose();

					// The marker takes the segment start at f_current; both passes begin at
					// point0, so frame f yields the same point from either pass.
					if (i==f_current)
					{
						current_point.Set(p1);
					}

					x += dx;
					y += dy;
				}
			}

			//track backword
			 x = p0.X;
			 y = p0.Y;
            // Stops at frame 1 and adds global motion where the forward pass subtracts it.
            for (int i = f; i >= System.Math.Max(f - visibility, 1); i--)
            {
                PointF globalmotion = new PointF(0, 0);
                if (relativeMotions && source.globalmotions != null && source.globalmotions.Length > i)
                {
                    globalmotion = source.globalmotions[i];
                }
				if (source.GetFlow(i,x,y,-1,out dx, out dy))
				{
					Pen pen = new Pen(Color.FromArgb((int)(opacity*System.Math.Sqrt(1-(f-i)/((float)visibility))*255),backColor),2.0f);
                    dx = dx + globalmotion.X;
                    dy = dy + globalmotion.Y;
				
					p1.X = x;
					p1.Y = y;

					p2.X = x + dx;
					p2.Y = y + dy;

					p1.Transform(SIFTFlowExtractor.normalizedBounds, destBounds);
					p2.Transform(SIFTFlowExtractor.normalizedBounds, destBounds);

					g.DrawLine(pen,p1.X,p1.Y,p2.X,p2.Y);

					if (controlpoint_size > 0) 
						g.DrawRectangle(pen,p1.X-controlpoint_size,p1.Y-controlpoint_size,controlpoint_size*2,controlpoint_size*2);
					pen.Dispose();

					if (i==f_current)
					{
						current_point.Set(p1);
					}

					x += dx;
					y += dy;
				}

			}
		


			//draw current point marker
			Pen mpen = new Pen(Color.FromArgb((int)System.Math.Min(255,markeropacity*255),cursorColor),2.0f);
            // Radius-9 circle; the Min keeps alpha at most 255.
            int marker_size = 9;
			g.DrawEllipse(mpen,current_point.X-marker_size,current_point.Y-marker_size,marker_size*2,marker_size*2);
			mpen.Dispose();
		}


		#endregion

		#region ICompactSerializable Members

		/// <summary>
		/// Stores only the first six opacities, as doubles; Deserialize reads them in this order,
		/// so the two must change together.
		/// </summary>
		public void Serialize(CompactSerialization.IO.CompactBinaryWriter writer)
		{
			writer.Write((double)videoOpacity);
			writer.Write((double)workingBitmapOpacity);
			writer.Write((double)keypointOpacity);
			writer.Write((double)outgoingMatchesOpacity);
			writer.Write((double)incomingMatchesOpacity);
			writer.Write((double)flowArrowsOpacity);
		}

		public void Deserialize(CompactSerialization.IO.CompactBinaryReader reader)
		{
			// Applying defaults first resets the fields absent from the stream instead of keeping
			// stale values.
			InitMembers();
			videoOpacity=(float)reader.ReadDouble();
			workingBitmapOpacity=(float)reader.ReadDouble();
			keypointOpacity=(float)reader.ReadDouble();
			outgoingMatchesOpacity=(float)reader.ReadDouble();
			incomingMatchesOpacity=(float)reader.ReadDouble();
			flowArrowsOpacity=(float)reader.ReadDouble();
		}

		#endregion
	}
}
