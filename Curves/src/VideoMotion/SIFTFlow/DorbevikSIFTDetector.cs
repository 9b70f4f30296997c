/*
 * Adapts a SIFTSharp Lowe feature detector to ISIFTDetector: each bitmap is resampled to a fixed
 * 127-pixel square, and the detected keypoints are copied into a KPointList whose bounds are that
 * square. The image map and detector are reused across calls; serialization writes nothing, and
 * loading rebuilds them with defaults.
 */
using System;
using System.Drawing;

namespace VideoMotion.SIFTFlow {
	[Serializable]
	class DorbevikSIFTDetector : ISIFTDetector, CompactSerialization.ICompactSerializable {
		private int workingResolution;
		private SIFTSharp.ImageMap imagemap;
		private SIFTSharp.LoweFeatureDetector detector;
		private RectangleF framebounds;

		protected void InitMembers() {
			workingResolution = 127;
			imagemap = new SIFTSharp.ImageMap(1,1);
			detector = new SIFTSharp.LoweFeatureDetector();
			detector.Verbose = false;
			// The bounds match the working resolution, so keypoint coordinates are in
			// working-image pixels.
			framebounds = new RectangleF(0, 0, workingResolution, workingResolution);
		}

		public DorbevikSIFTDetector() {
			InitMembers();
		}

		public KPointList DetectFeatures(Bitmap bitmap, bool withDebugInfo) {
			if(bitmap == null) return new KPointList();
			imagemap.Load(bitmap, workingResolution, workingResolution);
			detector.DetectFeatures(imagemap);
			KPointFull[] kpoints;
			if(detector.GlobalNaturalKeypoints == null) {
				kpoints = new KPointFull[0];
			} else {
				int count = detector.GlobalNaturalKeypoints.Count;
				kpoints = new KPointFull[count];
				for(int i = 0; i < count; i++)
					kpoints[i] = convertFull((SIFTSharp.KeypointN)detector.GlobalNaturalKeypoints[i]);
			}
			// The lists are emptied after copying, so this frame's keypoints are not left on the
			// reused detector.
			if(detector.GlobalKeypoints != null) detector.GlobalKeypoints.Clear();
			if(detector.GlobalNaturalKeypoints != null) detector.GlobalNaturalKeypoints.Clear();
			return new KPointList(withDebugInfo ? imagemap.WorkingBitmap : null, framebounds, kpoints);
		}

		private static KPointFull convertFull(SIFTSharp.KeypointN kp) {
			// Scale is passed for both scale arguments.
			return new KPointFull((float)kp.X, (float)kp.Y, (float)kp.Scale, (float)kp.Scale, (float)kp.Orientation, kp.Descriptor);
		}

		public virtual void Serialize(CompactSerialization.IO.CompactBinaryWriter writer) { }

		public virtual void Deserialize(CompactSerialization.IO.CompactBinaryReader reader) {
			// No data is read; loading just rebuilds the default members.
			InitMembers();
		}
	}
}
