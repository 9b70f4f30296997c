using System;
using System.Drawing;

namespace Utils
{
	public class SimpleButtonEventArgs : EventArgs
	{
	}

	/// <summary>
	/// A bitmap button drawn by its owner. Its size follows Bmp; a press and a release both on the
	/// button make a click, which raises ItemSelected.
	/// </summary>
	public class SimpleButton
	{
		public event EventHandler<SimpleButtonEventArgs> ItemSelected;

		public Bitmap Bmp;
		public float X;
		public float Y;
		bool hover = false;
		bool pressed = false;

		public int Width
		{
			get { return Bmp == null ? 0 : Bmp.Width; }
		}

		public int Height
		{
			get { return Bmp == null ? 0 : Bmp.Height; }
		}

		bool contains(float x, float y)
		{
			return x >= X && x < X + Width && y >= Y && y < Y + Height;
		}

		/// <summary>
		/// Returns true while the pointer is over the button, and when it has just left it.
		/// </summary>
		public bool update(float x, float y, bool pressed)
		{
			bool wasHover = hover;
			hover = contains(x, y);
			return hover || wasHover;
		}

		public bool on_press(PointF pt)
		{
			pressed = contains(pt.X, pt.Y);
			return pressed;
		}

		public void on_lift(PointF pt)
		{
			bool click = pressed && contains(pt.X, pt.Y);
			pressed = false;
			EventHandler<SimpleButtonEventArgs> h = ItemSelected;
			if (click && h != null)
				h(this, new SimpleButtonEventArgs());
		}

		public void render(Graphics g)
		{
			if (Bmp != null)
				Gems.drawImageAlpha(g, Bmp, X, Y, Width, Height, pressed ? 0.6f : (hover ? 1.0f : 0.85f));
		}
	}
}
