/*
 * Frame source: a frame count and a Bitmap for each integer frame index.
 */
using System.Drawing;

namespace VideoMotion {
	public interface IVideoFrameProvider {
		int GetFrameCount();
		Bitmap GetFrameBitmap(int frame);
	}
}
