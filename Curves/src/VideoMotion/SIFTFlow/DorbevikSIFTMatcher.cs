/*
 * Matches two keypoint lists by converting them to SIFTSharp keypoints, running SIFTSharp's
 * MultiMatch and turning its first match set back into paired KPoint arrays in the shared frame
 * bounds. Identical inputs skip the matcher and pair each point with itself. The settings are
 * fixed in InitMembers: no RANSAC, no area filter, and 3 to 500 keypoints per pair. Serialize
 * writes nothing and Deserialize restores the same defaults, so a round trip keeps only the type.
 */
using System;
using CompactSerialization;
using CompactSerialization.IO;
using System.Collections;

namespace VideoMotion.SIFTFlow {
	[Serializable]
	class DorbevikSIFTMatcher: ISIFTMatcher, ICompactSerializable {
		/// <summary>
		/// Matcher settings passed straight to LocateMatchSets; only InitMembers assigns them.
		/// </summary>
		private bool UseRANSAC;
		private bool useAreafilter;
		private int iMinPairKeypoints;
		private int iMaxPairKeypoints;

		public DorbevikSIFTMatcher() {
			this.InitMembers();
		}

		/// <summary>
		/// Shared by the constructor and Deserialize so both paths start from the same settings.
		/// </summary>
		protected void InitMembers() {
			this.UseRANSAC = false;
			this.useAreafilter = false;
			this.iMinPairKeypoints = 3;
			this.iMaxPairKeypoints = 500;
		}

		#region ISIFTMatcher Members

		/// <summary>
		/// Matches two keypoint sets from the same frame bounds. Null input, or the empty set that
		/// stands for a frame that could not be read, gives an empty match set, and different
		/// bounds throw.
		/// </summary>
		public KPointMatches MatchFeatures(KPointList from, KPointList to, bool withDebugInfo) {
			if (from == null || to == null || from.keypoints.Length == 0 || to.keypoints.Length == 0) {
				return new KPointMatches();
			}
			if (!from.framebounds.Equals(to.framebounds)) {
				throw new Exception("Cannot match features expressed in different coordinates systems");
			}

			KPointMatches result;
			// When both lists hold equal points in the same order, point i is paired with point i
			// and the matcher is not run; without debug info ClearGeomInfo and ClearDescriptorInfo
			// are called on the result.
			if (AreKeypointsIdentical(from, to)) {
				result = new KPointMatches(from.framebounds, from.keypoints, to.keypoints);
				if (!withDebugInfo) {
					result.ClearGeomInfo();
					result.ClearDescriptorInfo();
				}
				return result;
			}

			SIFTSharp.MultiMatch finder = new SIFTSharp.MultiMatch();
			finder.Verbose = false;  // if true then lots o' diag stuff

			ArrayList keysets = new ArrayList();

			// Each set gets a fixed label and zero for both int arguments; convert turns any entry
			// that is not a KPointFull into null.
			keysets.Add(new SIFTSharp.KeypointXMLList("image1",
				0, 0, new ArrayList(convert(from.keypoints))));

			keysets.Add(new SIFTSharp.KeypointXMLList("image2",
				0, 0, new ArrayList(convert(to.keypoints))));

			// load both sets of keypoints
			finder.LoadKeysetsFromMemory(keysets);

			ArrayList results = finder.LocateMatchSets(
				this.iMinPairKeypoints, // min # of keypoints for a successful match
				this.iMaxPairKeypoints, // max # of keypoints to match at a time
				this.UseRANSAC,  // whether to use the RANSAC method
				this.useAreafilter);

			// no info was found
			if (results.Count == 0) {
				return new KPointMatches();
			}

			// Only the first match set is used. Match i fills from_result[i] and to_result[i], so
			// the two arrays stay paired by index.
			SIFTSharp.MultiMatch.MatchSet ms = (SIFTSharp.MultiMatch.MatchSet) results[0];

			int len = ms.Matches.Count;
			KPoint[] from_result = new KPoint[len];
			KPoint[] to_result = new KPoint[len];
			for (int i = 0; i < len; i++) {
				SIFTSharp.Match m = (SIFTSharp.Match) ms.Matches[i];
				// With debug info each point keeps scale and orientation as a KPointGeom;
				// otherwise only X and Y survive.
				if (withDebugInfo) {
					from_result[i] = convertGeom(m.Kp1);
					to_result[i] = convertGeom(m.Kp2);
				} else {
					from_result[i] = convert(m.Kp1);
					to_result[i] = convert(m.Kp2);
				}
			}

			// from's bounds are used, which equal to's after the check above.
			KPointMatches matches = new KPointMatches(from.framebounds, from_result, to_result);

			// finished, release memory
			finder = null;
			ms = null;

			return matches;
		}

		#endregion


		/// <summary>
		/// Compares positions by exact float equality, index by index. Scale and orientation are
		/// compared only when both entries are KPointFull, descriptors only when both are non-null,
		/// so a KPointFull and a plain KPoint at the same place count as equal. Example: [(1,2)]
		/// against [(1,2)] gives true, and [(1,2)] against [(2,1)] fails at the X check.
		/// </summary>
		private bool AreKeypointsIdentical(KPointList from, KPointList to) {
			if (from == null || to == null || from.keypoints == null || to.keypoints == null) {
				return false;
			}
			if (from.keypoints.Length != to.keypoints.Length) {
				return false;
			}
			for (int i= 0; i < from.keypoints.Length; i++) {
				if (from.keypoints[i].X != to.keypoints[i].X) {
					return false;
				}
				if (from.keypoints[i].Y != to.keypoints[i].Y) {
					return false;
				}
				if (from.keypoints[i] is KPointFull && to.keypoints[i] is KPointFull) {
					KPointFull from_kpfull = (KPointFull) from.keypoints[i];
					KPointFull to_kpfull = (KPointFull) to.keypoints[i];
					if (from_kpfull.ScaleX != to_kpfull.ScaleX) {
						return false;
					}
					if (from_kpfull.ScaleY != to_kpfull.ScaleY) {
						return false;
					}
					if (from_kpfull.Orientation != to_kpfull.Orientation) {
						return false;
					}
					if (from_kpfull.Descriptor != null && to_kpfull.Descriptor != null) {
						if (from_kpfull.Descriptor.Length != to_kpfull.Descriptor.Length) {
							return false;
						}
						for (int j = 0; j < from_kpfull.Descriptor.Length; j++) {
							if (from_kpfull.Descriptor[j] != to_kpfull.Descriptor[j]) {
								return false;
							}
						}
					}
				}
			}
			return true;
		}

		#region Convert from/to this representation

		/// <summary>
		/// Only ScaleX becomes the single SIFTSharp Scale; ScaleY is dropped. Dim comes from the
		/// descriptor length, so a KPointFull needs a non-null Descriptor here.
		/// </summary>
		private static SIFTSharp.KeypointN convert(KPoint kp) {
			if (kp is KPointFull) {
				KPointFull kpf = (KPointFull) kp;
				SIFTSharp.KeypointN k = new SIFTSharp.KeypointN();
				k.X = kpf.X;
				k.Y = kpf.Y;
				k.Scale = kpf.ScaleX;
				k.Orientation = kpf.Orientation;
				k.Descriptor = kpf.Descriptor;
				k.Dim = kpf.Descriptor.Length;
				return k;
			}
			return null;
		}

		/// <summary>
		/// Keeps length and order, so output index i matches input index i.
		/// </summary>
		private static SIFTSharp.KeypointN[] convert(KPoint[] kp) {
			if (kp == null) return null;
			SIFTSharp.KeypointN[] res = new SIFTSharp.KeypointN[kp.Length];
			for (int i = 0; i < kp.Length; i++) {
				res[i] = convert(kp[i]);
			}
			return res;
		}

		/// <summary>
		/// Narrows the coordinates to float and keeps only the position.
		/// </summary>
		private static KPoint convert(SIFTSharp.KeypointN kp) {
			return new KPoint((float)kp.X, (float)kp.Y);
		}

		/// <summary>
		/// The single Scale fills both scale slots of KPointGeom.
		/// </summary>
		private static KPointGeom convertGeom(SIFTSharp.KeypointN kp) {
			return new KPointGeom((float)kp.X, (float)kp.Y, (float)kp.Scale, (float)kp.Scale, (float)kp.Orientation);
		}
		#endregion

		#region ICompactSerializable Members

		/// <summary>
		/// Ignores the reader and resets the defaults, matching Serialize, which writes nothing.
		/// </summary>
		public virtual void Deserialize(CompactBinaryReader reader) {
			this.InitMembers();
		}

		public virtual void Serialize(CompactBinaryWriter writer) {
		}
		#endregion
	}
}
