namespace VideoMotion.SIFTFlow {
	/// <summary>
	/// Pairs the keypoints of two frames.
	/// </summary>
	interface ISIFTMatcher {
		KPointMatches MatchFeatures(KPointList from, KPointList to, bool withDebugInfo);
	}
}
