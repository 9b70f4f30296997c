/*
 * Paint takes a Graphics, float frame, frame bounds, mouse position, and marker points with their
 * frame numbers; implementers raise the parameterless Refresh event.
 */
using System.Drawing;

namespace VideoMotion {
	public delegate void RenderableDelegate();

	public interface IRenderable {
		void Paint(Graphics g, float frame, RectangleF framebounds, Point mousePos, Point[] markers, float[] marker_frames);
		event RenderableDelegate Refresh;
	}
}
