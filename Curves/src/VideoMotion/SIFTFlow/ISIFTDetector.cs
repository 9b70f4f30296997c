namespace VideoMotion.SIFTFlow {
	/// <summary>
	/// Finds keypoints in one frame bitmap.
	/// </summary>
	interface ISIFTDetector {
		KPointList DetectFeatures(System.Drawing.Bitmap bitmap, bool withDebugInfo);
	}
}
