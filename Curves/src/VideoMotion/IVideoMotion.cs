/*
 * IVideoMotion returns Curves.Curve trajectories for a point at a float frame, given a search
 * window and frame bounds, in global and plain variants. IVideoMotionExtractor adds processing of
 * a frame segment chosen by SetSegmentToProcess, start and stop calls, per-frame and whole-video
 * status queries, and events for start, stop and each processed frame.
 */
using System;
using System.Drawing;

namespace VideoMotion {
	public delegate void ExtractorDelegate();
	public delegate void ExtractorFrameDelegate(int frame);

	public interface IVideoMotion: IDisposable {
		IVideoFrameProvider VideoFrames { get; }

		Curves.Curve GetGlobalMotionTrajectory(float frame, PointF point, int searchWindow, RectangleF frameBounds);
		Curves.Curve GetMotionTrajectory(float frame, PointF point, int searchWindow, RectangleF frameBounds);
	}

	public interface IVideoMotionExtractor: IVideoMotion, IDisposable {
		event ExtractorDelegate ProcessingStarted;
		event ExtractorDelegate ProcessingStopped;
		event ExtractorFrameDelegate Processed;
		void SetSegmentToProcess(int beginFrame, int endFrame);
		void StartProcessing();
		void StopProcessing();
		bool IsProcessing();
		int GetFrameBeingProcessed();
		bool IsProcessed(int frame);
		bool IsFullyProcessed();
	}
}
