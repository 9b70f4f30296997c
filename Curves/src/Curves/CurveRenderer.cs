/*
 * Draws a curve with GDI+ plus a cursor marking a value along it. Paint strokes the curve path
 * with a wide background pen, outlines the curve's widened path in the foreground colour, and then
 * draws the cursor either as a short red tick across the curve or as a bitmap centred on the
 * cursor through paintBitmap. The cursor pen, image attributes and colour matrix are static, so
 * every call shares them and changes them in place.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Curves {
	public class CurveRenderer {

		public static void Paint(Graphics g, Curve curve, Color bgcolor, Color fgcolor, int thickness, 
									float opacity, float cursorValue) {
			CurveRenderer.Paint(g, curve, bgcolor, fgcolor, thickness, opacity, cursorValue, null);
		}

		private static Pen cursorPen = new Pen(Color.Red, 2);
		private static Font m_font = new Font("verdana", 9);

		public static void Paint(Graphics g, Curve curve, Color bgcolor, Color fgcolor, int thickness, 
									float opacity, float cursorValue, Bitmap cursorBitmap) {
			if(opacity == 0) {
				return;
			}
			if(curve == null || curve.VerticesCount() == 0)
				return;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			// Opacity above 1 would make an alpha above 255, which Color.FromArgb rejects; at
			// opacity 0.5 the background alpha is 127 and the foreground alpha (int)(0.5*1.3*255)
			// = 165.
			Pen bPen = new Pen(Color.FromArgb((int)(opacity*255), bgcolor), thickness-3);
			bPen.LineJoin = LineJoin.Round;
			bPen.EndCap = LineCap.Round;
			bPen.StartCap = LineCap.Round;
			int alpha = (int)(opacity*1.3*255);
			if(alpha > 255) alpha = 255;
			Pen mPen = new Pen(Color.FromArgb(alpha, fgcolor), 1.2f);
			// The widened path is recomputed for this thickness before widenedPath is read.
			curve.computeWidenedPath(thickness);
			curve.widenedPath.FillMode = FillMode.Alternate;
			g.DrawPath(bPen, curve.Path);
			g.DrawPath(mPen, curve.widenedPath);
			bPen.Dispose();
			mPen.Dispose();
			// Cursor
			Point cursor = new Point(curve);
			cursor.Value = cursorValue;
			if(cursorBitmap == null) {
				// The tangent is scaled to length 7 and turned a quarter turn, giving a 14-pixel
				// tick centred on the cursor and perpendicular to the curve.
				Vector perpendic = cursor.ValueTangent;
				perpendic = perpendic.Normalized * 7;
				perpendic = new Vector(-perpendic.Y, perpendic.X);
				cursorPen.EndCap = LineCap.Round;
				cursorPen.StartCap = LineCap.Round;
				// Only the alpha changes; it stays on the shared pen until the next call sets it
				// again.
				cursorPen.Color = Color.FromArgb((int)(opacity*255), cursorPen.Color.R, cursorPen.Color.G, cursorPen.Color.B);
				g.DrawLine(cursorPen, cursor.X-perpendic.X, cursor.Y-perpendic.Y, cursor.X+perpendic.X, cursor.Y+perpendic.Y);
			} else {
				// Bitmap opacity is (opacity-0.05)*2 clamped to 0..1: 0.3 gives 0.5, 0.55 or more
				// gives 1, and 0.05 or less gives 0, which paintBitmap skips.
				paintBitmap(g, cursorBitmap, cursor.X, cursor.Y, Math.Min(1, Math.Max(0, (opacity-0.05f)*2)));
			}
			
			bPen.Dispose();
			mPen.Dispose();
		}

		public static Rectangle DisplayBounds(Curve curve) {
			return curve.GetIntBounds(6);
		}
		
		private static ImageAttributes imgAttributes = new ImageAttributes();
		private static ColorMatrix alphaMatrix;
		/// <summary>
		/// The matrix leaves colours unchanged and scales alpha through its Matrix33 entry, which
		/// paintBitmap overwrites before each draw.
		/// </summary>
		static CurveRenderer() {
			float[][] matrixValues = {
				new float[] {1, 0, 0, 0, 0},
				new float[] {0, 1, 0, 0, 0},
				new float[] {0, 0, 1, 0, 0},
				new float[] {0, 0, 0, 0.5f, 0},
				new float[] {0, 0, 0, 0, 1}
			};
			alphaMatrix = new ColorMatrix(matrixValues);
		}
		

		private static void paintBitmap(Graphics g, Bitmap im, float x, float y, float opacity) {
			if(im == null || opacity == 0) return;
			// Upper-left, upper-right and lower-left corners of the destination, centring the
			// image on (x, y); the half sizes use integer division.
			PointF[] destinationPoints = {
				new PointF(x-im.Width/2, y-im.Height/2),
				new PointF(x+im.Width/2, y-im.Height/2),
				new PointF(x-im.Width/2, y+im.Height/2)
			};
			Rectangle sourceRectangle = new Rectangle(0, 0, im.Width, im.Height);
			// Smoothing stays off on g after this returns.
			g.SmoothingMode = SmoothingMode.None;
			alphaMatrix.Matrix33 = opacity;
			imgAttributes.SetColorMatrix(alphaMatrix);
			g.DrawImage(im, destinationPoints, sourceRectangle, GraphicsUnit.Pixel, imgAttributes);
		}
	}
}
