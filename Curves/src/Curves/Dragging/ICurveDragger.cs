/*
 * Declares dragging over a Curve: begin, drag and end take x,y coordinates, with reset and
 * CurrentPoint.
 */
namespace Curves.Dragging {
	public interface ICurveDragger {
		Curve Curve { get; set; }
		void beginDrag(float x, float y);
		void drag(float x, float y);
		void endDrag(float x, float y);
		void reset();
		Point CurrentPoint { get; }
	}
}
