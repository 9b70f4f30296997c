/*
 * Builds a bounding-sphere hierarchy over a curve's segments to speed up nearest-point queries.
 * Each segment becomes a leaf sphere in (X, Y, arc length) space. The SphereTree constructor
 * greedily pairs nearby spheres under InternalSphereNode parents until few roots remain.
 * closestPointTo then descends from those roots, dropping spheres that cannot beat the best upper
 * bound found so far, and asks the curve for exact closest points only on the segments that
 * survive.
 */
using System;
using System.Collections.Generic;

namespace Curves.Acceleration {
	abstract class SphereNode {
		public abstract bool isLeaf { get; }

		public abstract SphereNode firstChild { get; }
		public abstract SphereNode secondChild { get; }
		public abstract Curve curve { get; }
		public abstract int firstIndex { get; }

		protected float cX, cY, cZ, r;

		/// <summary>
		/// maxDistanceTo is an upper bound and minDistanceTo a lower bound on the distance from the
		/// query point to anything inside the sphere; the lower bound goes negative when the query
		/// point lies inside.
		/// </summary>
		public float maxDistanceTo(float x, float y, float z) { return distanceToCenter(x,y,z) + r; }
		public float minDistanceTo(float x, float y, float z) { return distanceToCenter(x,y,z) - r; }
		public float radius { get { return r; } }
		public void getCenter(out float x, out float y, out float z) { x = cX; y = cY; z = cZ; }

		protected float distanceToCenter(float x, float y, float z) {
			float dx = x - cX, dy = y - cY, dz = z - cZ;
			return (float)Math.Sqrt(dx*dx+dy*dy+dz*dz);
		}
	}

	class InternalSphereNode : SphereNode {
		SphereNode first, second;

		public override bool isLeaf { get { return false; } }

		public override SphereNode firstChild { get { return first; } }
		public override SphereNode secondChild { get { return second; } }

		public override Curve curve { get { return null; } }
		public override int firstIndex { get { return -1; } }

		public InternalSphereNode(SphereNode n1, SphereNode n2) {
			first = n1; second = n2;
			float x1, y1, z1, x2, y2, z2;
			n1.getCenter(out x1, out y1, out z1);
			n2.getCenter(out x2, out y2, out z2);
			// The parent is centred midway between the child centres and made just large enough to
			// hold both children; e.g. a child at (0,0,0) with r 1 and one at (4,0,0) with r 2
			// give centre (2,0,0) and radius max(2+1, 2+2) = 4.
			cX = 0.5f * (x1 + x2);
			cY = 0.5f * (y1 + y2);
			cZ = 0.5f * (z1 + z2);
			float r1 = n1.maxDistanceTo(cX, cY, cZ);
			float r2 = n2.maxDistanceTo(cX, cY, cZ);
			r = Math.Max(r1, r2);
		}
	}

	class LeafSphereNode : SphereNode {
		public override bool isLeaf { get { return true; } }

		public override SphereNode firstChild { get { return null; } }
		public override SphereNode secondChild { get { return null; } }

		private Curve theCurve;
		private int fIndex;

		public override Curve curve { get { return theCurve; } }
		public override int firstIndex { get { return fIndex; } }

		public LeafSphereNode(Curve curve, int segmentIndex) {
			theCurve = curve;
			fIndex = segmentIndex;
			// The sphere spans the segment from vertex segmentIndex to segmentIndex+1, so both
			// indices must be valid; it is centred on the segment midpoint with radius half the
			// segment length.
			Point p1 = new Point(curve), p2 = new Point(curve);
			p1.Index = segmentIndex; p2.Index = segmentIndex+1;
			float x1 = p1.X, y1 = p1.Y, z1 = p1.ArcLength,
					x2 = p2.X, y2 = p2.Y, z2 = p2.ArcLength;
			cX = 0.5f * (x1 + x2);
			cY = 0.5f * (y1 + y2);
			cZ = 0.5f * (z1 + z2);
			float dx = x1 - cX, dy = y1 - cY, dz = z1 - cZ;
			r = (float)Math.Sqrt(dx*dx + dy*dy + dz*dz);
		}
	}

	public class SphereTree {
		private List<SphereNode> nodes = new List<SphereNode>();

		public SphereTree(Curve curve) {
			// A curve with n vertices yields n-1 leaves, and none at all with fewer than two
			// vertices.
			for(int i = 0; i < curve.VerticesCount()-1; i++) {
				SphereNode n = new LeafSphereNode(curve, i);
				nodes.Add(n);
			}
			// With 100 leaves this gives (int)(100*0.15) = 15, and the Min then lowers it to 10,
			// so the target never exceeds MIN_TREES.
			int targetCount = (int)(nodes.Count * REDUCTION_PERCENT);
			targetCount = Math.Min(targetCount, MIN_TREES);
			int retry = 0;
			// retry counts consecutive nodes that found no partner; once it equals the node count,
			// a full rotation of the queue produced no merge and the loop ends.
			while(nodes.Count > targetCount && retry < nodes.Count) {
				SphereNode nd = nodes[0];
				nodes.RemoveAt(0);
				bool merged = false;
				float x, y, z;
				nd.getCenter(out x, out y, out z);
				foreach(SphereNode n in nodes) {
					// minDistanceTo plus radius is simply the centre-to-centre distance, and a
					// pair merges when that is below 1.5 times their summed radii.
					float centerDistance = n.minDistanceTo(x, y, z) + n.radius;
					float r = nd.radius + n.radius;
					if(centerDistance < DISTANCE_FACTOR * r) {
						// Changing the list inside the foreach works only because the break
						// follows at once; the new parent goes to the back of the queue.
						nodes.Remove(n);
						SphereNode newNode = new InternalSphereNode(nd, n);
						nodes.Add(newNode);
						merged = true;
						break;
					}
				}
				if(merged) {
					retry = 0;
				} else {
					retry++;
					nodes.Add(nd);
				}
			}
		}

		public Point closestPointTo(float x, float y, float z) {
			// bestmargin holds the smallest upper bound seen on the distance to the curve; a node
			// whose lower bound is not below it is dropped along with its subtree.
			float bestmargin = float.MaxValue;
			List<SphereNode> potential = new List<SphereNode>();
			List<SphereNode> toprocess = new List<SphereNode>(nodes);
			while(toprocess.Count > 0) {
				SphereNode node = toprocess[0];
				toprocess.RemoveAt(0);
				float mindist = node.minDistanceTo(x, y, z);
				if(mindist < bestmargin) {
					// minDistanceTo plus twice the radius equals maxDistanceTo, the node's upper
					// bound.
					mindist += 2 * node.radius;
					if(mindist < bestmargin)
						bestmargin = mindist;
					if(node.isLeaf) {
						potential.Add(node);
					} else {
						toprocess.Add(node.firstChild);
						toprocess.Add(node.secondChild);
					}
				}
			}
			Point closest = null, current = null;
			bestmargin = float.MaxValue;
			// Each surviving leaf gets an exact distance from its segment; if none survive, as
			// with a curve of fewer than two vertices, null is returned.
			foreach(SphereNode node in potential) {
				float dist;
				Point p1 = new Point(node.curve), p2 = new Point(node.curve);
				p1.Index = node.firstIndex;
				p2.Index = p1.Index+1;
				current = node.curve.GetClosest3DPointToLine(x, y, z, p1, p2, 1, out dist);
				if(dist < bestmargin) {
					bestmargin = dist;
					closest = current;
				}
			}
			return closest;
		}

		public const float REDUCTION_PERCENT = 0.15f;
		public const int MIN_TREES = 10;
		public const float DISTANCE_FACTOR = 1.5f;
	}
}
