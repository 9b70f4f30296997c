using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Utils
{
	/// <summary>
	/// Direct pixel access to a bitmap through LockBits.
	/// </summary>
	public class FastBitmap
	{
		private Bitmap bitmap;

		public FastBitmap(Bitmap bitmap)
		{
			this.bitmap = bitmap;
		}

		public Bitmap Bitmap
		{
			get { return bitmap; }
		}

		/// <summary>
		/// Turns the bitmap grey in place: each pixel takes the luminance of its colour, alpha kept.
		/// </summary>
		public unsafe void MakeGreyUnsafeFaster()
		{
			int bytesPerPixel = Image.GetPixelFormatSize(bitmap.PixelFormat) / 8;
			if (bytesPerPixel < 3)
				return;
			Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
			BitmapData data = bitmap.LockBits(rect, ImageLockMode.ReadWrite, bitmap.PixelFormat);
			try
			{
				for (int y = 0; y < data.Height; y++)
				{
					byte* p = (byte*)data.Scan0 + y * data.Stride;
					for (int x = 0; x < data.Width; x++, p += bytesPerPixel)
					{
						// Pixels are stored blue, green, red.
						byte grey = (byte)((p[0] * 29 + p[1] * 150 + p[2] * 77) >> 8);
						p[0] = p[1] = p[2] = grey;
					}
				}
			}
			finally
			{
				bitmap.UnlockBits(data);
			}
		}
	}
}
