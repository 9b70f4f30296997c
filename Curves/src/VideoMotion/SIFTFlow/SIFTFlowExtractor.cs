/*
 * Estimates motion in a video from SIFT keypoints matched between each frame and the next.
 * Process, run once per frame, fills the features, matches and globalmotions arrays, which are
 * indexed by frame, and drops feature data once both neighbouring pairs are matched unless debug
 * info is kept. Trajectories are then built from those arrays, either by chaining the displacement
 * of the nearest matched keypoint from frame to frame or by adding the per-frame global motion.
 * All coordinates are kept in the unit square and converted back to frame bounds when a curve is
 * produced.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace VideoMotion.SIFTFlow {
	[Serializable]
	public class SIFTFlowExtractor : BasicMotionExtractor, IRenderable, IConfigurable, CompactSerialization.ICompactSerializable {
		private int frameSearchWindow;
		private float frameAxisScale;
		private static SIFTConfig configurator = new SIFTConfig();

		private ISIFTDetector detector;
		private ISIFTMatcher matcher;

		internal SIFTFlowRenderer renderer;
		internal KPointList[] features;
		/// <summary>
		/// matches[i] pairs keypoints of frame i with frame i+1, and points with the same index in
		/// its from and to arrays belong together.
		/// </summary>
		internal KPointMatches[] matches;
		internal static RectangleF normalizedBounds = new RectangleF(0, 0, 1, 1);
		internal static System.Drawing.PointF dummypoint = new PointF(0,0);
		/// <summary>
		/// globalmotions[i] is the dominant displacement from frame i to i+1 in unit-square
		/// coordinates.
		/// </summary>
		internal PointF[] globalmotions;

		protected void InitMembers() {
			frameSearchWindow = 1;
			frameAxisScale = 0.2f;
			renderer = new SIFTFlowRenderer(this);
		}

		internal SIFTFlowExtractor(IVideoFrameProvider frames, ISIFTDetector detector, ISIFTMatcher matcher)
		:base(frames) {
			InitMembers();
			this.detector = detector;
			this.matcher = matcher;
			features = new KPointList[GetFrameCount()];
			matches = new KPointMatches[GetFrameCount()];
			globalmotions = new PointF[GetFrameCount()];
		}

		// Processing =============================================================================================

		protected override bool Process(int frame) {
			// The last frame has no successor to match, so nothing is done for it.
			if(frame == GetFrameCount() - 1) return true;
			DetectFeatures(frame);
			if(!ContinueProcessing()) return false;
			DetectFeatures(frame+1);
			if(!ContinueProcessing()) return false;
			DetectMatchesWithNext(frame);
			// Cleanup follows matching because it only drops a frame's features once the pairs on
			// both sides have been matched.
			CleanupFeatures(frame);
			CleanupFeatures(frame+1);
			ComputeGlobalMotionWithNext(frame);
			return true;
		}

		public override bool KeepDebugInfo {
			get {return base.KeepDebugInfo;}
			set {
				if(base.KeepDebugInfo == value) return;
				if(value) { base.KeepDebugInfo = true; return; }
				base.KeepDebugInfo = false;
				// Switching debug info off strips every stored frame; switching it on affects only
				// frames processed from then on.
				lock(features) for(int i = 0; i < GetFrameCount(); i++) CleanupFeatures(i);
				lock(matches) for(int i = 0; i < GetFrameCount()-1; i++) CleanupMatches(i);
				GC.Collect();
			}
		}

		private void CleanupFeatures(int f) {
			if(features[f] == null)
				return;
			if(! KeepDebugInfo)
				features[f].usedBitmap = null;
			// && binds tighter than ||, so a frame is still needed while the pair before or the
			// pair after it is unmatched; frame 0 depends only on matches[0].
			bool matchesPending = (f > 0 && matches[f-1] == null || f < GetFrameCount()-1 && matches[f] == null);
			if(!matchesPending) {
				if(KeepDebugInfo) {
					// With debug info kept, the keypoints stay for display but their descriptors
					// are released.
					features[f].ClearDescriptorInfo();
				} else {
					features[f] = null;
				}
			}
		}

		private void CleanupMatches(int f) {
			if(f == GetFrameCount()-1 || matches[f] == null) return;
			if(! KeepDebugInfo)
				matches[f].ClearGeomInfo();
		}

		private void DetectFeatures(int frame) {
			// Features are cached, so a frame shared by two pairs is detected once.
			if(features[frame] != null) return;
			Bitmap bitmap = GetFrameBitmap(frame);
			// A missing bitmap gets an empty list, so matching and cleanup still go ahead.
			if(bitmap == null) {
				features[frame] = new KPointList();
				return;
			}
			KPointList list = detector.DetectFeatures(bitmap, KeepDebugInfo);
			features[frame] = list;
		}

		private void DetectMatchesWithNext(int frame) {
			if(matches[frame] != null) return;
			if(features[frame] == null || features[frame+1] == null) {
				matches[frame] = new KPointMatches();
				return;
			}
			matches[frame] = matcher.MatchFeatures(features[frame], features[frame+1], KeepDebugInfo);
			// Matches are stored in the unit square so that later lookups work independently of
			// frame size.
			matches[frame].Transform(normalizedBounds);
		}

		internal KPoint[] getMatches(int fromFrame, int toFrame) {
			if(fromFrame < 0 || toFrame < 0 || fromFrame > GetFrameCount()-1 || toFrame > GetFrameCount()-1)
				return null;
			// Forward lookups read the from side of matches[fromFrame]; backward lookups read the
			// to side of the pair ending at fromFrame.
			if(toFrame == fromFrame+1) {
				return matches[fromFrame] == null ? null : matches[fromFrame].from;
			} else if(toFrame == fromFrame-1) {
				return matches[toFrame] == null ? null : matches[toFrame].to;
			} else {
				return null; // only adjacent frames are currently matched
			}
		}

		private void ComputeGlobalMotionWithNext(int frame) {
			if(matches[frame] == null) {
				globalmotions[frame] = new PointF(0,0); return;
			}
			// Both arrays come from matches[frame] and are assumed to have equal length, pairing
			// index i across them.
			KPoint[] f1fwd = getMatches(frame, frame+1), f1bwd = getMatches(frame+1, frame);
			if(f1fwd == null || f1fwd.Length == 0 || f1bwd == null || f1bwd.Length == 0) {
				globalmotions[frame] = new PointF(0,0); return;
			}
			float[] dx = new float[f1fwd.Length];
			float[] dy = new float[f1fwd.Length];
			for(int i = 0; i < f1fwd.Length; i++) {
				dx[i] = f1bwd[i].X - f1fwd[i].X;
				dy[i] = f1bwd[i].Y - f1fwd[i].Y;
			}
			// These start as the bounding box of all displacements.
			float dxmin = 0, dxmax = 0, dymin = 0, dymax = 0;
			for(int i = 0; i < dx.Length; i++) {
				if(i == 0 || dx[i] > dxmax) dxmax = dx[i];
				if(i == 0 || dx[i] < dxmin) dxmin = dx[i];
				if(i == 0 || dy[i] > dymax) dymax = dy[i];
				if(i == 0 || dy[i] < dymin) dymin = dy[i];
			}
			int maxItems = dx.Length;
			// Each of up to 20 rounds halves the box toward the quadrant holding the most
			// displacements, with ties going in the order NW, NE, SE, SW, and stops once at most
			// one is left. A dense cluster of similar displacements therefore wins over scattered
			// outliers, so the result follows the dominant motion rather than the mean.
			for(int i = 0; i < 20 && maxItems > 1; i++) {
				int maxnw = getNPointsIn(dx, dy, dxmin, (dxmin+dxmax)/2, dymin, (dymin+dymax)/2),
					maxne = getNPointsIn(dx, dy, (dxmin+dxmax)/2, dxmax, dymin, (dymin+dymax)/2),
					maxse = getNPointsIn(dx, dy, (dxmin+dxmax)/2, dxmax, (dymin+dymax)/2, dymax),
					maxsw = getNPointsIn(dx, dy, dxmin, (dxmin+dxmax)/2, (dymin+dymax)/2, dymax);
				if(maxnw >= Math.Max(Math.Max(maxne, maxse), maxsw)) {
					maxItems = maxnw;dxmax = (dxmin+dxmax) / 2; dymax = (dymin+dymax)/2;
				} else if(maxne >= Math.Max(Math.Max(maxnw, maxse), maxsw)) {
					maxItems = maxne;dxmin = (dxmin+dxmax) / 2; dymax = (dymin+dymax)/2;
				} else if(maxse >= Math.Max(Math.Max(maxnw, maxne), maxsw)) {
					maxItems = maxse;dxmin = (dxmin+dxmax) / 2; dymin = (dymin+dymax)/2;
				} else if(maxsw >= Math.Max(Math.Max(maxnw, maxne), maxse)) {
					maxItems = maxsw;dxmax = (dxmin+dxmax) / 2; dymin = (dymin+dymax)/2;
				}
			}
			// If the final box holds no displacement, getPointIn falls back to index 0.
			int closest = getPointIn(dx, dy, dxmin, dxmax, dymin, dymax);
			globalmotions[frame] = new PointF(dx[closest], dy[closest]);
		}

		private int getNPointsIn(float[] dx, float[] dy, float dx0, float dx1, float dy0, float dy1) {
			int count = 0;
			for(int i = 0; i < dx.Length; i++) {
				// Boxes are half-open, so a value equal to the upper edge is not counted.
				if(dx[i] >= dx0 && dx[i] < dx1 && dy[i] >= dy0 && dy[i] < dy1) count++;
			}
			return count;
		}

		private int getPointIn(float[] dx, float[] dy, float dx0, float dx1, float dy0, float dy1) {
			for(int i = 0; i < dx.Length; i++) {
				if(dx[i] >= dx0 && dx[i] < dx1 && dy[i] >= dy0 && dy[i] < dy1) return i;
			}
			return 0;
		}

		internal bool GetFlow(int frame, float x, float y, int way, out float fx, out float fy) {
			fx = fy = 0;
			int closestframe, closestkeypoint;
			if(getClosestKeypoint(frame, x, y, way, out closestframe, out closestkeypoint)) {
				// Both lookups are non-null here, since getClosestKeypoint found this keypoint in
				// the first one; way is +1 or -1.
				KPoint curr = getMatches(closestframe, closestframe+way)[closestkeypoint];
				KPoint dest = getMatches(closestframe+way, closestframe)[closestkeypoint];
				fx = dest.X - curr.X;
				fy = dest.Y - curr.Y;
				return true;
			}
			return false;
		}

		private bool getClosestKeypoint(int frame, float x, float y, int way,
				out int cframe, out int ckeypoint) {
			cframe = -1; ckeypoint = -1;
			float best = float.MaxValue;
			int keypoint = -1;
			int kframe = -1;
			// The default window of 1 searches only the given frame; a window of 5 would cover
			// frame-2 through frame+2.
			for(int f = frame - (frameSearchWindow-1)/2; f <= frame + (frameSearchWindow-1)/2; f++) {
				KPoint[] currPoints = getMatches(f, f+way);
				if(currPoints != null) {
					for(int cp = 0; cp < currPoints.Length; cp++) {
						float dist = (currPoints[cp].X-x)*(currPoints[cp].X-x)
							+ (currPoints[cp].Y-y)*(currPoints[cp].Y-y)
							+ (f-frame)*frameAxisScale*((f-frame)*frameAxisScale);
						if(dist < best) {
							best = dist;
							keypoint = cp;
							kframe = f;
						}
					}
				}
			}
			if(kframe == -1 || keypoint == -1)
				return false;
			cframe = kframe;
			ckeypoint = keypoint;
			return true;
		}

		// Tracking ===============================================================================================

		public override Curves.Curve GetMotionTrajectory(float frame, PointF point, int searchWindow, RectangleF frameBounds) {
			return BuildTrajectory(false, frame, point, searchWindow, frameBounds);
		}

		public override Curves.Curve GetGlobalMotionTrajectory(float frame, PointF point, int searchWindow, RectangleF frameBounds) {
			return BuildTrajectory(true, frame, point, searchWindow, frameBounds);
		}
		
		private Curves.Curve BuildTrajectory(bool global, float frame, PointF point, int searchWindow, RectangleF frameBounds) {
			if(frame < 0 || frame >= GetFrameCount())
				return null;
			KPoint mypoint = new KPoint(0,0);
			// A frame in the last half frame rounds to the frame count, so it is kept to the last
			// frame.
			int fromframe = Math.Min((int)Math.Round(frame), GetFrameCount()-1);
			// int.MaxValue means the whole video and is handled apart so that fromframe +
			// searchWindow cannot overflow; e.g. frame 4.6 with window 3 in 10 frames gives frames
			// 2 to 8.
			int startframe = searchWindow == int.MaxValue ? 0 : Math.Max(0, fromframe - searchWindow);
			int endframe = searchWindow == int.MaxValue ? GetFrameCount()-1 : Math.Min(GetFrameCount()-1, fromframe + searchWindow);
			int actualstartframe = startframe, actualendframe = endframe;
			if(endframe - startframe < 0) {
				return new Curves.Curve();
			}
			mypoint.X = point.X;
			mypoint.Y = point.Y;
			mypoint.Transform(frameBounds, normalizedBounds);
			// point is a copy of the argument, so from here on the start position is in
			// unit-square coordinates.
			point.X = mypoint.X; point.Y = mypoint.Y;
			float[] trajx = new float[endframe-startframe+1], trajy = new float[endframe-startframe+1];

			float currx = point.X, curry = point.Y;
			float fx, fy;
			// The forward pass records each position and then steps with the flow at that frame;
			// if no flow is found, the end of the range is cut back.
			for(int f = fromframe; f <= endframe; f++) {
				trajx[f-startframe] = currx;
				trajy[f-startframe] = curry;
				if(!global) {
					if(! GetFlow(f, currx, curry, 1, out fx, out fy)) {
						actualendframe = f-1;
						break;
					}
					currx += fx;
					curry += fy;
				} else {
					currx += globalmotions[f].X;
					curry += globalmotions[f].Y;
				}
			}
			currx = point.X; curry = point.Y;
			// The backward pass starts again from the same point and rewrites trajx[fromframe]
			// with the same value.
			for(int f = fromframe; f >= startframe; f--) {
				trajx[f-startframe] = currx;
				trajy[f-startframe] = curry;
				if(!global) {
					if(! GetFlow(f, currx, curry, -1, out fx, out fy)) {
						actualstartframe = f;
						break;
					}
					currx += fx;
					curry += fy;
				} else {
					// Stepping back from frame f undoes the motion of the pair (f-1, f); frame 0
					// has nothing before it.
					if(f > 0) {
						currx += -globalmotions[f-1].X;
						curry += -globalmotions[f-1].Y;
					} else { actualstartframe = f; break; }
				}
			}
			// A range trimmed to a single frame or less yields null.
			if(actualendframe <= actualstartframe) {
				return null;
			}
			// The arrays are trimmed to the range actually reached.
			if(actualendframe < endframe || actualstartframe > startframe) {
				float[] newtrajx = new float[actualendframe-actualstartframe+1],
						newtrajy = new float[actualendframe-actualstartframe+1];
				for(int i = 0; i < actualendframe-actualstartframe+1; i++) {
					newtrajx[i] = trajx[i+actualstartframe-startframe];
					newtrajy[i] = trajy[i+actualstartframe-startframe];
				}
				trajx = newtrajx; trajy = newtrajy; startframe = actualstartframe; endframe = actualendframe;
			}
			Curves.Curve curve = new Curves.Curve();
			// Curve points are added for frames startframe through endframe-1, each with its frame
			// number and converted back to frame coordinates.
			for(int i = startframe; i < endframe; i++) {
				mypoint.X = trajx[i-startframe]; mypoint.Y = trajy[i-startframe];
				mypoint.Transform(normalizedBounds, frameBounds);
				curve.Add(mypoint.X, mypoint.Y, i);
			}
			return curve;
		}

		// RENDERING ==============================================================================================

		public override void Paint(Graphics g, float frame, RectangleF framebounds, Point mousePos, Point[] markers, float[] marker_frames) {
			// The renderer draws before the base class.
			if(! ShowDebugInfo) return;
			renderer.Paint(g, frame, framebounds, mousePos, markers, marker_frames);
			base.Paint(g, frame, framebounds, mousePos, markers, marker_frames);
		}

		// VISIBLE =============================================================================================

		public Form GetConfigurationWindow() {
			// One static configuration form serves every extractor and is pointed at this one
			// before being returned.
			configurator.SetExtractor(this);
			return configurator;
		}

		// PERSISTENCE =========================================================================================

		public override void Serialize(CompactSerialization.IO.CompactBinaryWriter writer) {
			// Processing is stopped first so the arrays do not change while being written; the
			// write order must match the read order in Deserialize.
			EnsureProcessingStopped();
			base.Serialize(writer);
			writer.WriteObject(detector);
			writer.WriteObject(matcher);
			writer.WriteObject(renderer);
			writer.WriteObject(features);
			writer.WriteObject(matches);
			writer.WriteObject(globalmotions);
		}

		public override void Deserialize(CompactSerialization.IO.CompactBinaryReader reader) {
			// frameSearchWindow and frameAxisScale are not stored, so they come back at their
			// defaults here.
			InitMembers();
			base.Deserialize(reader);
			detector = (ISIFTDetector) reader.ReadObject();
			matcher = (ISIFTMatcher) reader.ReadObject();
			renderer = (SIFTFlowRenderer) reader.ReadObject();
			// The loaded renderer's back-reference is pointed at this extractor.
			renderer.source = this;
			features = (KPointList[]) reader.ReadObject();
			matches = (KPointMatches[]) reader.ReadObject();
			globalmotions = (PointF[]) reader.ReadObject();
		}
	}
}
