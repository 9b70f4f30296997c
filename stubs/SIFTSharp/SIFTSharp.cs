// Stand-in for the SIFTSharp feature library (not served by any registry): a plain corner detector and descriptor matcher with only the members this project calls.
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace SIFTSharp {
	/// <summary>A grey map (0..255 floats) resampled from a bitmap by area averaging.</summary>
	public class ImageMap {
		private int width, height;
		private float[] data;
		private Bitmap working;
		private bool dirty = true;

		public ImageMap(int width, int height) {
			this.width = Math.Max(1, width);
			this.height = Math.Max(1, height);
			data = new float[this.width * this.height];
		}

		public int XDim { get { return width; } }
		public int YDim { get { return height; } }
		internal float[] Data { get { return data; } }

		public void Load(Bitmap bmp, int width, int height) {
			this.width = Math.Max(1, width);
			this.height = Math.Max(1, height);
			data = new float[this.width * this.height];
			dirty = true;
			int sw = bmp.Width, sh = bmp.Height;
			float[] grey = ReadGrey(bmp);
			int[][] xi; float[][] xw; int[][] yi; float[][] yw;
			BoxWeights(sw, this.width, out xi, out xw);
			BoxWeights(sh, this.height, out yi, out yw);
			float[] tmp = new float[sh * this.width];   // rows resampled horizontally
			for (int y = 0; y < sh; y++)
				for (int x = 0; x < this.width; x++) {
					float s = 0; int[] ii = xi[x]; float[] ww = xw[x];
					for (int k = 0; k < ii.Length; k++) s += grey[y * sw + ii[k]] * ww[k];
					tmp[y * this.width + x] = s;
				}
			for (int y = 0; y < this.height; y++) {
				int[] ii = yi[y]; float[] ww = yw[y];
				for (int x = 0; x < this.width; x++) {
					float s = 0;
					for (int k = 0; k < ii.Length; k++) s += tmp[ii[k] * this.width + x] * ww[k];
					data[y * this.width + x] = s;
				}
			}
		}

		// For each destination cell, the source cells it covers and their normalized overlap.
		private static void BoxWeights(int src, int dst, out int[][] idx, out float[][] wts) {
			idx = new int[dst][]; wts = new float[dst][];
			double scale = (double)src / dst;
			for (int d = 0; d < dst; d++) {
				double a = d * scale, b = (d + 1) * scale;
				int s0 = (int)Math.Floor(a), s1 = Math.Min(src - 1, (int)Math.Ceiling(b) - 1);
				if (s1 < s0) s1 = s0;
				idx[d] = new int[s1 - s0 + 1]; wts[d] = new float[s1 - s0 + 1];
				for (int s = s0; s <= s1; s++) {
					double ov = Math.Min(b, s + 1) - Math.Max(a, s);
					idx[d][s - s0] = s; wts[d][s - s0] = (float)(Math.Max(0, ov) / scale);
				}
			}
		}

		private static float[] ReadGrey(Bitmap bmp) {
			int w = bmp.Width, h = bmp.Height;
			PixelFormat pf = bmp.PixelFormat;
			int bpp = pf == PixelFormat.Format24bppRgb ? 3 :
				(pf == PixelFormat.Format32bppArgb || pf == PixelFormat.Format32bppRgb || pf == PixelFormat.Format32bppPArgb) ? 4 : 0;
			Bitmap src = bmp;
			if (bpp == 0) {   // other formats (indexed, 16 bit ...) are drawn onto a 32 bit copy
				src = new Bitmap(w, h, PixelFormat.Format32bppArgb);
				using (Graphics g = Graphics.FromImage(src)) g.DrawImage(bmp, 0, 0, w, h);
				pf = PixelFormat.Format32bppArgb; bpp = 4;
			}
			float[] grey = new float[w * h];
			BitmapData bd = src.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, pf);
			try {
				byte[] row = new byte[w * bpp];
				for (int y = 0; y < h; y++) {
					Marshal.Copy(new IntPtr(bd.Scan0.ToInt64() + (long)y * bd.Stride), row, 0, row.Length);
					for (int x = 0, o = 0; x < w; x++, o += bpp)
						grey[y * w + x] = 0.114f * row[o] + 0.587f * row[o + 1] + 0.299f * row[o + 2];
				}
			} finally {
				src.UnlockBits(bd);
				if (src != bmp) src.Dispose();
			}
			return grey;
		}

		/// <summary>The map as a grey bitmap; the same bitmap object is reused while the size is unchanged.</summary>
		public Bitmap WorkingBitmap {
			get {
				if (working == null || working.Width != width || working.Height != height) {
					if (working != null) working.Dispose();
					working = new Bitmap(width, height, PixelFormat.Format32bppArgb);
					dirty = true;
				}
				if (dirty) {
					BitmapData bd = working.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
					byte[] row = new byte[width * 4];
					for (int y = 0; y < height; y++) {
						for (int x = 0; x < width; x++) {
							byte v = (byte)Math.Max(0, Math.Min(255, (int)(data[y * width + x] + 0.5f)));
							row[4 * x] = v; row[4 * x + 1] = v; row[4 * x + 2] = v; row[4 * x + 3] = 255;
						}
						Marshal.Copy(row, 0, new IntPtr(bd.Scan0.ToInt64() + (long)y * bd.Stride), row.Length);
					}
					working.UnlockBits(bd);
					dirty = false;
				}
				return working;
			}
		}
	}

	public class KeypointN {
		public double X, Y, Scale, Orientation;
		public int[] Descriptor;
		public int Dim;
		public KeypointN() { }
	}

	/// <summary>
	/// Shi-Tomasi corners (minimum eigenvalue of the smoothed structure tensor), non-maximum
	/// suppressed, refined to sub-pixel position, each described by a normalized 9x9 grid of
	/// intensities sampled every 2 px around it (not rotation-normalized).
	/// </summary>
	public class LoweFeatureDetector {
		public bool Verbose;
		public ArrayList GlobalKeypoints = new ArrayList();
		public ArrayList GlobalNaturalKeypoints = new ArrayList();

		private const int GridHalf = 4, GridStep = 2, Margin = 6, NmsRadius = 2, MaxKeypoints = 400;
		private const float RelThreshold = 0.01f, AbsThreshold = 4f;

		public void DetectFeatures(ImageMap map) {
			int w = map.XDim, h = map.YDim;
			float[] s = Blur(map.Data, w, h, 1.0f);
			float[] xx = new float[w * h], yy = new float[w * h], xy = new float[w * h];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++) {
					int i = y * w + x;
					float gx = 0.5f * (s[y * w + Math.Min(w - 1, x + 1)] - s[y * w + Math.Max(0, x - 1)]);
					float gy = 0.5f * (s[Math.Min(h - 1, y + 1) * w + x] - s[Math.Max(0, y - 1) * w + x]);
					xx[i] = gx * gx; yy[i] = gy * gy; xy[i] = gx * gy;
				}
			xx = Blur(xx, w, h, 1.5f); yy = Blur(yy, w, h, 1.5f); xy = Blur(xy, w, h, 1.5f);
			float[] r = new float[w * h];
			float rmax = 0;
			for (int i = 0; i < r.Length; i++) {
				float a = xx[i], c = yy[i], b = xy[i], d = 0.5f * (a - c);
				r[i] = 0.5f * (a + c) - (float)Math.Sqrt(d * d + b * b);
				if (r[i] > rmax) rmax = r[i];
			}
			float thr = Math.Max(AbsThreshold, RelThreshold * rmax);
			ArrayList cand = new ArrayList();
			for (int y = Margin; y < h - Margin; y++)
				for (int x = Margin; x < w - Margin; x++) {
					float v = r[y * w + x];
					if (v <= thr) continue;
					bool isMax = true;
					for (int dy = -NmsRadius; dy <= NmsRadius && isMax; dy++)
						for (int dx = -NmsRadius; dx <= NmsRadius; dx++) {
							if (dx == 0 && dy == 0) continue;
							float q = r[(y + dy) * w + x + dx];
							// ties go to the first pixel in scan order
							if (q > v || (q == v && (dy < 0 || (dy == 0 && dx < 0)))) { isMax = false; break; }
						}
					if (isMax) cand.Add(new float[] { v, x, y });
				}
			cand.Sort(new ResponseOrder());
			int n = Math.Min(MaxKeypoints, cand.Count);
			for (int k = 0; k < n; k++) {
				float[] c = (float[])cand[k];
				int x = (int)c[1], y = (int)c[2];
				KeypointN kp = new KeypointN();
				kp.X = x + Peak(r[y * w + x - 1], r[y * w + x], r[y * w + x + 1]);
				kp.Y = y + Peak(r[(y - 1) * w + x], r[y * w + x], r[(y + 1) * w + x]);
				// Every keypoint gets the fixed scale 1.5 in this stub, whereas SIFT detection
				// gives each keypoint the scale at which it was found in its scale space.
				kp.Scale = 1.5;
				kp.Orientation = Orientation(s, w, h, x, y);
				kp.Descriptor = Describe(s, w, h, (float)kp.X, (float)kp.Y);
				kp.Dim = kp.Descriptor.Length;
				GlobalKeypoints.Add(kp);
				GlobalNaturalKeypoints.Add(kp);
			}
			if (Verbose) Console.WriteLine("SIFTSharp: {0} keypoints of {1} candidates", n, cand.Count);
		}

		private class ResponseOrder : IComparer {
			public int Compare(object a, object b) { return ((float[])b)[0].CompareTo(((float[])a)[0]); }
		}

		// Offset of a parabola's vertex through three samples, in -0.5..0.5.
		private static double Peak(float l, float c, float r) {
			float den = l - 2 * c + r;
			if (den >= 0) return 0;
			return Math.Max(-0.5, Math.Min(0.5, 0.5 * (l - r) / den));
		}

		// Dominant gradient direction (radians) over a 7x7 window.
		private static double Orientation(float[] s, int w, int h, int x, int y) {
			double sx = 0, sy = 0;
			for (int dy = -3; dy <= 3; dy++)
				for (int dx = -3; dx <= 3; dx++) {
					int px = Clamp(x + dx, 1, w - 2), py = Clamp(y + dy, 1, h - 2);
					double gx = s[py * w + px + 1] - s[py * w + px - 1];
					double gy = s[(py + 1) * w + px] - s[(py - 1) * w + px];
					double m = Math.Sqrt(gx * gx + gy * gy);
					// doubled angles so opposite gradients of an edge add up instead of cancelling
					double a = 2 * Math.Atan2(gy, gx);
					sx += m * Math.Cos(a); sy += m * Math.Sin(a);
				}
			return 0.5 * Math.Atan2(sy, sx);
		}

		private static int[] Describe(float[] s, int w, int h, float x, float y) {
			// The descriptor is 81 normalized intensities from a 9x9 grid, so Dim is 81, unlike
			// the 128 gradient-histogram values of a SIFT descriptor.
			int side = 2 * GridHalf + 1, n = side * side;
			float[] v = new float[n];
			double sum = 0, sum2 = 0;
			for (int j = 0, k = 0; j < side; j++)
				for (int i = 0; i < side; i++, k++) {
					v[k] = Sample(s, w, h, x + (i - GridHalf) * GridStep, y + (j - GridHalf) * GridStep);
					sum += v[k]; sum2 += v[k] * v[k];
				}
			double mean = sum / n, sd = Math.Sqrt(Math.Max(1e-6, sum2 / n - mean * mean)) + 1;
			int[] d = new int[n];
			for (int k = 0; k < n; k++) d[k] = Clamp((int)Math.Round(128 + 40 * (v[k] - mean) / sd), 0, 255);
			return d;
		}

		private static float Sample(float[] s, int w, int h, float x, float y) {
			x = Math.Max(0, Math.Min(w - 1.001f, x)); y = Math.Max(0, Math.Min(h - 1.001f, y));
			int x0 = (int)x, y0 = (int)y; float fx = x - x0, fy = y - y0;
			int x1 = Math.Min(w - 1, x0 + 1), y1 = Math.Min(h - 1, y0 + 1);
			return (1 - fy) * ((1 - fx) * s[y0 * w + x0] + fx * s[y0 * w + x1]) + fy * ((1 - fx) * s[y1 * w + x0] + fx * s[y1 * w + x1]);
		}

		private static int Clamp(int v, int lo, int hi) { return v < lo ? lo : (v > hi ? hi : v); }

		// Separable Gaussian blur with clamped borders.
		private static float[] Blur(float[] src, int w, int h, float sigma) {
			int rad = (int)Math.Ceiling(2.5 * sigma);
			float[] k = new float[2 * rad + 1];
			float ks = 0;
			for (int i = -rad; i <= rad; i++) { k[i + rad] = (float)Math.Exp(-i * i / (2.0 * sigma * sigma)); ks += k[i + rad]; }
			for (int i = 0; i < k.Length; i++) k[i] /= ks;
			float[] tmp = new float[w * h], dst = new float[w * h];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++) {
					float a = 0;
					for (int i = -rad; i <= rad; i++) a += k[i + rad] * src[y * w + Clamp(x + i, 0, w - 1)];
					tmp[y * w + x] = a;
				}
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++) {
					float a = 0;
					for (int i = -rad; i <= rad; i++) a += k[i + rad] * tmp[Clamp(y + i, 0, h - 1) * w + x];
					dst[y * w + x] = a;
				}
			return dst;
		}
	}

	public class KeypointXMLList {
		public ArrayList Arr;
		public KeypointXMLList(string name, int xdim, int ydim, ArrayList keypoints) {
			Arr = keypoints ?? new ArrayList();
		}
	}

	public class Match {
		public KeypointN Kp1, Kp2;
		public double Dist1;
		public Match(KeypointN kp1, KeypointN kp2, double dist1) { Kp1 = kp1; Kp2 = kp2; Dist1 = dist1; }
	}

	/// <summary>
	/// Matches the first keyset against the second: nearest descriptor (Euclidean), accepted when
	/// it is clearly nearer than the second nearest and the pairing is mutual.
	/// </summary>
	public class MultiMatch {
		public bool Verbose;
		private ArrayList keysets = new ArrayList();
		private const double Ratio = 0.75;

		public class MatchSet {
			public ArrayList Matches = new ArrayList();
		}

		public void LoadKeysetsFromMemory(ArrayList keysets) {
			this.keysets = keysets ?? new ArrayList();
		}

		/// <summary>RANSAC and the area filter are not implemented; the flags are accepted and ignored.</summary>
		public ArrayList LocateMatchSets(int minKeys, int maxKeys, bool useRansac, bool useAreaFilter) {
			ArrayList result = new ArrayList();
			if (keysets.Count < 2) return result;
			KeypointN[] a = Valid(((KeypointXMLList)keysets[0]).Arr), b = Valid(((KeypointXMLList)keysets[1]).Arr);
			if (a.Length == 0 || b.Length < 2) return result;
			double[] dist = new double[a.Length * b.Length];
			for (int i = 0; i < a.Length; i++)
				for (int j = 0; j < b.Length; j++) dist[i * b.Length + j] = Distance(a[i].Descriptor, b[j].Descriptor);
			ArrayList found = new ArrayList();
			for (int i = 0; i < a.Length; i++) {
				int best = -1; double d1 = double.MaxValue, d2 = double.MaxValue;
				for (int j = 0; j < b.Length; j++) {
					double d = dist[i * b.Length + j];
					if (d < d1) { d2 = d1; d1 = d; best = j; } else if (d < d2) d2 = d;
				}
				if (best < 0 || !(d1 < Ratio * Ratio * d2)) continue;   // squared distances
				bool mutual = true;
				for (int k = 0; k < a.Length && mutual; k++)
					if (k != i && dist[k * b.Length + best] < d1) mutual = false;
				if (mutual) found.Add(new Match(a[i], b[best], Math.Sqrt(d1)));
			}
			if (found.Count < Math.Max(1, minKeys)) return result;
			found.Sort(new DistOrder());
			MatchSet ms = new MatchSet();
			for (int i = 0; i < found.Count && (maxKeys <= 0 || i < maxKeys); i++) ms.Matches.Add(found[i]);
			if (Verbose) Console.WriteLine("SIFTSharp: {0} matches of {1}x{2} keypoints", ms.Matches.Count, a.Length, b.Length);
			result.Add(ms);
			return result;
		}

		private class DistOrder : IComparer {
			public int Compare(object x, object y) { return ((Match)x).Dist1.CompareTo(((Match)y).Dist1); }
		}

		private static KeypointN[] Valid(ArrayList list) {
			ArrayList v = new ArrayList();
			if (list != null)
				foreach (object o in list) {
					KeypointN k = o as KeypointN;
					if (k != null && k.Descriptor != null && k.Descriptor.Length > 0) v.Add(k);
				}
			return (KeypointN[])v.ToArray(typeof(KeypointN));
		}

		private static double Distance(int[] p, int[] q) {
			if (p.Length != q.Length) return double.MaxValue;
			long s = 0;
			for (int i = 0; i < p.Length; i++) { long d = p[i] - q[i]; s += d * d; }
			return s;
		}
	}
}
