using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Utils
{
	/// <summary>
	/// Small drawing and geometry helpers.
	/// </summary>
	public static class Gems
	{
		public static GraphicsPath RoundedRectangle(float x, float y, float width, float height, float radius)
		{
			GraphicsPath path = new GraphicsPath();
			// The corner arcs cannot be larger than the rectangle itself.
			float d = Math.Min(2 * radius, Math.Min(width, height));
			if (d <= 0)
			{
				path.AddRectangle(new RectangleF(x, y, Math.Max(width, 0), Math.Max(height, 0)));
				return path;
			}
			path.AddArc(x, y, d, d, 180, 90);
			path.AddArc(x + width - d, y, d, d, 270, 90);
			path.AddArc(x + width - d, y + height - d, d, d, 0, 90);
			path.AddArc(x, y + height - d, d, d, 90, 90);
			path.CloseFigure();
			return path;
		}

		/// <summary>
		/// Draws the whole image into the given rectangle with its alpha scaled by alpha. Under
		/// Mono, libgdiplus darkens an image without an alpha channel instead of blending it, so
		/// such an image is blended through a copy that has one.
		/// </summary>
		public static void drawImageAlpha(Graphics g, Image image, float x, float y, float width, float height, float alpha)
		{
			if (alpha < 1 && !Image.IsAlphaPixelFormat(image.PixelFormat))
			{
				using (Bitmap withAlpha = new Bitmap(image))
					drawImageAlpha(g, withAlpha, x, y, width, height, alpha);
				return;
			}
			ColorMatrix matrix = new ColorMatrix();
			matrix.Matrix33 = alpha;
			using (ImageAttributes attributes = new ImageAttributes())
			{
				attributes.SetColorMatrix(matrix);
				PointF[] dest = new PointF[] { new PointF(x, y), new PointF(x + width, y), new PointF(x, y + height) };
				g.DrawImage(image, dest, new RectangleF(0, 0, image.Width, image.Height), GraphicsUnit.Pixel, attributes);
			}
		}

		public static float Distance(PointF p, float x, float y)
		{
			return (float)Math.Sqrt((p.X - x) * (p.X - x) + (p.Y - y) * (p.Y - y));
		}
	}
}
