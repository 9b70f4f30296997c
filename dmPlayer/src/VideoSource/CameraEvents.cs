using System;
using System.Drawing;

namespace VideoSource
{
	public delegate void CameraEventHandler(object sender, CameraEventArgs e);

	/// <summary>
	/// A frame shown by a source: the bitmap, its index and the length of the video in frames.
	/// </summary>
	public class CameraEventArgs : EventArgs
	{
		public Bitmap Bitmap;
		public int CurrentPos;
		public int VideoLength;

		public CameraEventArgs(Bitmap bitmap, int currentPos, int videoLength)
		{
			Bitmap = bitmap;
			CurrentPos = currentPos;
			VideoLength = videoLength;
		}
	}

	/// <summary>
	/// label is "updated" when frame Frame, Bmp, has been buffered, and "finished" once all are.
	/// </summary>
	public class BufferEventArgs : EventArgs
	{
		public string label;
		public int Frame;
		public Bitmap Bmp;

		public BufferEventArgs(string label, int frame, Bitmap bmp)
		{
			this.label = label;
			Frame = frame;
			Bmp = bmp;
		}
	}
}
