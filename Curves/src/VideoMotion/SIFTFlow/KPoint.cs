using System;
using System.Drawing;
using CompactSerialization;
using CompactSerialization.IO;

namespace VideoMotion.SIFTFlow {
	/// <summary>
	/// A keypoint position in the coordinates of the frame bounds of the list that holds it.
	/// </summary>
	[Serializable]
	internal class KPoint {
		public float X;
		public float Y;

		public KPoint() { }

		public KPoint(float x, float y) {
			X = x;
			Y = y;
		}

		/// <summary>
		/// Maps the point from one rectangle to another, e.g. (63.5, 127) from 0,0,127,127 to
		/// 0,0,1,1 gives (0.5, 1).
		/// </summary>
		public void Transform(RectangleF from, RectangleF to) {
			X = to.X + (X - from.X) * to.Width / from.Width;
			Y = to.Y + (Y - from.Y) * to.Height / from.Height;
		}

		/// <summary>
		/// Copies the other point's position, and its geometry when both points have one.
		/// </summary>
		public void Set(KPoint other) {
			X = other.X;
			Y = other.Y;
			KPointGeom geom = this as KPointGeom, otherGeom = other as KPointGeom;
			if(geom != null && otherGeom != null) {
				geom.ScaleX = otherGeom.ScaleX;
				geom.ScaleY = otherGeom.ScaleY;
				geom.Orientation = otherGeom.Orientation;
			}
		}

		internal virtual KPoint Copy() {
			return new KPoint(X, Y);
		}

		// Each point is written with a kind byte, so lists of mixed points read back as written.
		internal static void Write(CompactBinaryWriter writer, KPoint[] points) {
			writer.Write(points == null ? -1 : points.Length);
			if(points == null) return;
			foreach(KPoint p in points) {
				KPointGeom g = p as KPointGeom;
				KPointFull f = p as KPointFull;
				writer.Write((byte)(p == null ? 0 : f != null ? 3 : g != null ? 2 : 1));
				if(p == null) continue;
				writer.Write(p.X);
				writer.Write(p.Y);
				if(g != null) {
					writer.Write(g.ScaleX);
					writer.Write(g.ScaleY);
					writer.Write(g.Orientation);
				}
				if(f != null) writer.WriteObject(f.Descriptor);
			}
		}

		internal static void WriteBounds(CompactBinaryWriter writer, RectangleF r) {
			writer.Write(r.X);
			writer.Write(r.Y);
			writer.Write(r.Width);
			writer.Write(r.Height);
		}

		internal static RectangleF ReadBounds(CompactBinaryReader reader) {
			return new RectangleF(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
		}

		internal static KPoint[] Read(CompactBinaryReader reader) {
			int n = reader.ReadInt32();
			if(n < 0) return null;
			KPoint[] points = new KPoint[n];
			for(int i = 0; i < n; i++) {
				byte kind = reader.ReadByte();
				if(kind == 0) continue;
				float x = reader.ReadSingle(), y = reader.ReadSingle();
				if(kind == 1) {
					points[i] = new KPoint(x, y);
					continue;
				}
				float sx = reader.ReadSingle(), sy = reader.ReadSingle(), o = reader.ReadSingle();
				points[i] = kind == 2 ? new KPointGeom(x, y, sx, sy, o)
					: new KPointFull(x, y, sx, sy, o, (int[])reader.ReadObject());
			}
			return points;
		}
	}

	[Serializable]
	internal class KPointGeom : KPoint {
		public float ScaleX;
		public float ScaleY;
		public float Orientation;

		public KPointGeom(float x, float y, float scaleX, float scaleY, float orientation) : base(x, y) {
			ScaleX = scaleX;
			ScaleY = scaleY;
			Orientation = orientation;
		}

		internal override KPoint Copy() {
			return new KPointGeom(X, Y, ScaleX, ScaleY, Orientation);
		}
	}

	[Serializable]
	internal class KPointFull : KPointGeom {
		public int[] Descriptor;

		public KPointFull(float x, float y, float scaleX, float scaleY, float orientation, int[] descriptor)
			: base(x, y, scaleX, scaleY, orientation) {
			Descriptor = descriptor;
		}

		internal override KPoint Copy() {
			return new KPointFull(X, Y, ScaleX, ScaleY, Orientation, Descriptor);
		}
	}

	/// <summary>
	/// The keypoints of one frame, in the coordinates of framebounds, with the bitmap they were
	/// found in when debug info is kept.
	/// </summary>
	[Serializable]
	internal class KPointList : ICompactSerializable {
		public Bitmap usedBitmap;
		public RectangleF framebounds;
		public KPoint[] keypoints;

		public KPointList() {
			keypoints = new KPoint[0];
		}

		public KPointList(Bitmap usedBitmap, RectangleF framebounds, KPoint[] keypoints) {
			this.usedBitmap = usedBitmap;
			this.framebounds = framebounds;
			this.keypoints = keypoints;
		}

		/// <summary>
		/// Full points lose their descriptors and keep their geometry.
		/// </summary>
		public void ClearDescriptorInfo() {
			keypoints = KPointMatches.Strip(keypoints, true);
		}

		public void Serialize(CompactBinaryWriter writer) {
			writer.WriteObject(usedBitmap);
			KPoint.WriteBounds(writer, framebounds);
			KPoint.Write(writer, keypoints);
		}

		public void Deserialize(CompactBinaryReader reader) {
			usedBitmap = (Bitmap)reader.ReadObject();
			framebounds = KPoint.ReadBounds(reader);
			keypoints = KPoint.Read(reader);
		}
	}

	/// <summary>
	/// Matches between two frames: from[i] in the first frame matches to[i] in the second, both in
	/// the coordinates of framebounds.
	/// </summary>
	[Serializable]
	internal class KPointMatches : ICompactSerializable {
		public RectangleF framebounds;
		public KPoint[] from;
		public KPoint[] to;

		public KPointMatches() {
			from = new KPoint[0];
			to = new KPoint[0];
		}

		public KPointMatches(RectangleF framebounds, KPoint[] from, KPoint[] to) {
			this.framebounds = framebounds;
			this.from = from;
			this.to = to;
		}

		/// <summary>
		/// Every point becomes a plain position.
		/// </summary>
		public void ClearGeomInfo() {
			from = Strip(from, false);
			to = Strip(to, false);
		}

		public void ClearDescriptorInfo() {
			from = Strip(from, true);
			to = Strip(to, true);
		}

		/// <summary>
		/// Maps both sides into newBounds, which become the framebounds. The points are copied
		/// into new arrays, so keypoints shared with a frame's list keep that list's coordinates.
		/// </summary>
		public void Transform(RectangleF newBounds) {
			from = transformed(from, newBounds);
			to = transformed(to, newBounds);
			framebounds = newBounds;
		}

		private KPoint[] transformed(KPoint[] side, RectangleF newBounds) {
			if(side == null) return null;
			KPoint[] result = new KPoint[side.Length];
			for(int i = 0; i < side.Length; i++)
				if(side[i] != null) {
					result[i] = side[i].Copy();
					result[i].Transform(framebounds, newBounds);
				}
			return result;
		}

		// New arrays of new points, so arrays shared with other lists, or typed as arrays of a
		// subclass, are left as they are.
		internal static KPoint[] Strip(KPoint[] points, bool keepGeom) {
			if(points == null) return null;
			KPoint[] result = new KPoint[points.Length];
			for(int i = 0; i < points.Length; i++) {
				KPointGeom g = points[i] as KPointGeom;
				if(points[i] == null) continue;
				result[i] = keepGeom && g != null ? new KPointGeom(g.X, g.Y, g.ScaleX, g.ScaleY, g.Orientation)
					: new KPoint(points[i].X, points[i].Y);
			}
			return result;
		}

		public void Serialize(CompactBinaryWriter writer) {
			KPoint.WriteBounds(writer, framebounds);
			KPoint.Write(writer, from);
			KPoint.Write(writer, to);
		}

		public void Deserialize(CompactBinaryReader reader) {
			framebounds = KPoint.ReadBounds(reader);
			from = KPoint.Read(reader);
			to = KPoint.Read(reader);
		}
	}
}
