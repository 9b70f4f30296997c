/*
 * Internal contract giving a tangent for a point and parameters for points or vertices.
 */
namespace Curves {
	internal interface IAveTangentHelper {
		Vector getTangent(Point p);
		float getParameter(Point p);
		float getParameter(Vertex v);
	}
}
