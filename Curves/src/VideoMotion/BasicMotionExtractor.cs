using System;
using System.Drawing;
using System.Threading;
using CompactSerialization;
using CompactSerialization.IO;

namespace VideoMotion {
	/// <summary>
	/// Processes a frame segment on a background thread, frame by frame through Process, and keeps
	/// which frames are done. A stop asked from the processing thread itself (as in the player's
	/// autosave) never waits for it, and a start asked from it lets the loop go on; a stop asked
	/// from another thread meanwhile still ends it.
	/// </summary>
	[Serializable]
	public abstract class BasicMotionExtractor : IVideoMotionExtractor, IRenderable, ICompactSerializable {
		public event ExtractorDelegate ProcessingStarted;
		public event ExtractorDelegate ProcessingStopped;
		public event ExtractorFrameDelegate Processed;
		public event RenderableDelegate Refresh;

		private IVideoFrameProvider frames;
		private bool[] processed;
		private int beginFrame, endFrame;
		private object sync;
		[NonSerialized] private Thread thread;
		private volatile bool stopAsked, ownStopAsked;
		private volatile int frameBeingProcessed;
		private ThreadPriority priority;
		private bool keepDebugInfo;

		public bool ShowDebugInfo;

		private void InitMembers(IVideoFrameProvider frames, bool[] processed) {
			this.frames = frames;
			this.processed = processed;
			beginFrame = 0;
			endFrame = processed.Length - 1;
			sync = new object();
			frameBeingProcessed = -1;
			priority = ThreadPriority.Lowest;
			ShowDebugInfo = true;
		}

		protected BasicMotionExtractor(IVideoFrameProvider frames) {
			InitMembers(frames, new bool[frames.GetFrameCount()]);
		}

		public IVideoFrameProvider VideoFrames {
			get { return frames; }
		}

		public int GetFrameCount() {
			return frames.GetFrameCount();
		}

		public Bitmap GetFrameBitmap(int frame) {
			return frames.GetFrameBitmap(frame);
		}

		public virtual bool KeepDebugInfo {
			get { return keepDebugInfo; }
			set { keepDebugInfo = value; }
		}

		public ThreadPriority Priority {
			get { return priority; }
			set {
				priority = value;
				Thread t = thread;
				if(t != null && t.IsAlive) t.Priority = value;
			}
		}

		// Processing =============================================================================================

		/// <summary>
		/// Works out one frame; false when it was cut short and the frame is not done.
		/// </summary>
		protected abstract bool Process(int frame);

		public void SetSegmentToProcess(int beginFrame, int endFrame) {
			this.beginFrame = Math.Max(0, beginFrame);
			this.endFrame = Math.Min(processed.Length - 1, endFrame);
		}

		public void StartProcessing() {
			Thread previous;
			lock(sync) {
				if(thread == Thread.CurrentThread) {
					ownStopAsked = false;
					return;
				}
				if(thread != null && thread.IsAlive && !stopAsked) return;
				previous = thread;
			}
			// A thread still finishing after a stop is waited for, so only one thread processes.
			if(previous != null) previous.Join();
			lock(sync) {
				if(thread != null && thread != previous) return;
				stopAsked = ownStopAsked = false;
				thread = new Thread(processingLoop);
				thread.IsBackground = true;
				thread.Name = "motion extraction";
				thread.Priority = priority;
				thread.Start();
			}
		}

		public void StopProcessing() {
			if(thread == Thread.CurrentThread) ownStopAsked = true;
			else stopAsked = true;
		}

		/// <summary>
		/// Asks for a stop and waits until the thread has ended, unless called from that thread.
		/// </summary>
		public void EnsureProcessingStopped() {
			StopProcessing();
			Thread t = thread;
			if(t != null && t != Thread.CurrentThread) t.Join();
		}

		protected bool ContinueProcessing() {
			return !stopAsked && !ownStopAsked;
		}

		private void processingLoop() {
			if(ProcessingStarted != null) ProcessingStarted();
			try {
				for(int f = beginFrame; f <= endFrame && ContinueProcessing(); f++) {
					if(processed[f]) continue;
					frameBeingProcessed = f;
					if(!Process(f)) continue;
					processed[f] = true;
					if(Processed != null) Processed(f);
					if(Refresh != null) Refresh();
				}
			} finally {
				frameBeingProcessed = -1;
				lock(sync) if(thread == Thread.CurrentThread) thread = null;
				if(ProcessingStopped != null) ProcessingStopped();
			}
		}

		public bool IsProcessing() {
			Thread t = thread;
			return t != null && t.IsAlive;
		}

		public bool IsProcessed(int frame) {
			return frame >= 0 && frame < processed.Length && processed[frame];
		}

		public bool IsFullyProcessed() {
			return GetFramesProcessed() == processed.Length;
		}

		public int GetFrameBeingProcessed() {
			return frameBeingProcessed;
		}

		public int GetFramesProcessed() {
			int count = 0;
			foreach(bool done in processed) if(done) count++;
			return count;
		}

		public void Dispose() {
			EnsureProcessingStopped();
		}

		// Tracking and rendering =================================================================================

		public abstract Curves.Curve GetMotionTrajectory(float frame, PointF point, int searchWindow, RectangleF frameBounds);
		public abstract Curves.Curve GetGlobalMotionTrajectory(float frame, PointF point, int searchWindow, RectangleF frameBounds);

		public virtual void Paint(Graphics g, float frame, RectangleF framebounds, Point mousePos, Point[] markers, float[] marker_frames) {
		}

		// PERSISTENCE =========================================================================================

		public virtual void Serialize(CompactBinaryWriter writer) {
			writer.WriteObject(frames);
			writer.Write(processed.Length);
			foreach(bool done in processed) writer.Write(done);
		}

		public virtual void Deserialize(CompactBinaryReader reader) {
			IVideoFrameProvider source = (IVideoFrameProvider)reader.ReadObject();
			bool[] done = new bool[reader.ReadInt32()];
			for(int i = 0; i < done.Length; i++) done[i] = reader.ReadBoolean();
			InitMembers(source, done);
		}
	}
}
