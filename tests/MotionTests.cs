/*
 * Runs a generated moving-square clip through AVI writing, the video source, SIFT matching and the
 * motion extractor, then checks trajectories, drawing, saving and loading, and buffering. Open
 * builds a VideoFileSource for a path, and Process drives a motion over every frame and waits
 * until it is fully processed. Several tests stop, save and restart processing from inside the
 * Processed event, which runs on the processing thread; they coordinate with the test thread
 * through events and waits.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using CompactSerialization;
using VideoMotion;
using VideoMotion.SIFTFlow;
using VideoSource;
using Xunit;

// The motion library and the parts that it rests on: the video source, the SIFT
// stand-in, the extractor's thread and the motion file.
public class MotionTests
{
	/// <summary>
	/// Shared by every test: 12 generated frames, and a rectangle covering the whole frame that is
	/// passed wherever the motion API takes bounds.
	/// </summary>
	static readonly Bitmap[] clip = TestMedia.MovingSquare(12);
	static readonly RectangleF bounds = new RectangleF(0, 0, TestMedia.W, TestMedia.H);

	static VideoFileSource Open(string path)
	{
		// The type is registered on each open, ahead of the tests that serialize a motion holding
		// this source.
		CompactFormatterServices.RegisterCompactType(typeof(VideoFileSource));
		VideoFileSource source = new VideoFileSource();
		source.VideoSource = path;
		return source;
	}

	static BasicMotionExtractor Process(VideoFileSource source)
	{
		// The whole clip, frames 0 to Length − 1, is processed. The assert fails if WaitFor gives
		// up before IsFullyProcessed turns true.
		BasicMotionExtractor motion = (BasicMotionExtractor)VideoMotionFactory.GetMotion(source);
		motion.SetSegmentToProcess(0, source.Length - 1);
		motion.StartProcessing();
		Assert.True(TestMedia.WaitFor(motion.IsFullyProcessed));
		return motion;
	}

	static PointF SquareCentre(int frame)
	{
		Point p = TestMedia.SquareAt(frame);
		return new PointF(p.X + TestMedia.Side / 2, p.Y + TestMedia.Side / 2);
	}

	[Fact]
	public void SiftMatchesAreDisplacedByTheShiftOfThePicture()
	{
		// The copy is the picture drawn 8 right and 4 down, so each true match should move by (8,
		// 4). The test needs more than 20 matches, and over 90% of them within 1.5 px of that
		// shift.
		Bitmap picture = clip[0], shifted = new Bitmap(picture.Width, picture.Height);
		using (Graphics g = Graphics.FromImage(shifted))
			g.DrawImage(picture, 8, 4, picture.Width, picture.Height);
		DorbevikSIFTDetector detector = new DorbevikSIFTDetector();
		KPointMatches m = new DorbevikSIFTMatcher().MatchFeatures(detector.DetectFeatures(picture, false), detector.DetectFeatures(shifted, false), false);
		m.Transform(bounds);
		Assert.True(m.from.Length > 20);
		int near = Enumerable.Range(0, m.from.Length).Count(i => Math.Abs(m.to[i].X - m.from[i].X - 8) < 1.5 && Math.Abs(m.to[i].Y - m.from[i].Y - 4) < 1.5);
		Assert.True(near > m.from.Length * 0.9, near + " of " + m.from.Length);
	}

	[Fact]
	public void MotionTrajectoryFollowsTheSquareAndTheBackgroundStaysStill()
	{
		IVideoMotion motion = Process(Open(TestMedia.WriteAvi("track.avi", clip, false)));
		// Tracked from the square's centre at frame 2, the curve at value 8 must lie within 3 px
		// of the square's centre at frame 8.
		Curves.Curve track = motion.GetMotionTrajectory(2, SquareCentre(2), int.MaxValue, bounds);
		Curves.Point at = new Curves.Point(track);
		at.Value = 8;
		Assert.InRange(at.X, SquareCentre(8).X - 3, SquareCentre(8).X + 3);
		Assert.InRange(at.Y, SquareCentre(8).Y - 3, SquareCentre(8).Y + 3);
		// (120,100) is a background point, so its global trajectory must stay within 1 px of it.
		Curves.Curve still = motion.GetGlobalMotionTrajectory(2, new PointF(120, 100), int.MaxValue, bounds);
		foreach (Curves.Vertex v in still)
			Assert.True(Math.Abs(v.X - 120) < 1 && Math.Abs(v.Y - 100) < 1, v.X + "," + v.Y);
		// A time in the last half frame is tracked from the last frame.
		at = new Curves.Point(motion.GetMotionTrajectory(clip.Length - 0.3f, SquareCentre(clip.Length - 1), int.MaxValue, bounds));
		at.Value = 8;
		Assert.InRange(at.X, SquareCentre(8).X - 3, SquareCentre(8).X + 3);
	}

	[Fact]
	public void RendererDrawsMatchArrowsUpToTheLastFrame()
	{
		SIFTFlowExtractor motion = (SIFTFlowExtractor)Process(Open(TestMedia.WriteAvi("arrows.avi", clip, false)));
		motion.renderer.incomingMatchesOpacity = 1;
		motion.renderer.outgoingMatchesOpacity = 1;
		// Outgoing arrows on the frame before the last, incoming ones on the last.
		foreach (int frame in new[] { clip.Length - 2, clip.Length - 1 })
		{
			Bitmap[] drawn = new Bitmap[2];
			// Each frame is painted once with arrows at opacity 0 and once at opacity 1, and some
			// pixel must differ between the two.
			for (int arrows = 0; arrows < 2; arrows++)
			{
				motion.renderer.arrowsOpacity = arrows;
				drawn[arrows] = new Bitmap(TestMedia.W, TestMedia.H);
				using (Graphics g = Graphics.FromImage(drawn[arrows]))
					motion.Paint(g, frame, bounds, Point.Empty, new Point[0], new float[0]);
			}
			Assert.Contains(Enumerable.Range(0, TestMedia.W * TestMedia.H), i => drawn[0].GetPixel(i % TestMedia.W, i / TestMedia.W) != drawn[1].GetPixel(i % TestMedia.W, i / TestMedia.W));
		}
	}

	[Fact]
	public void SavedMotionLoadsWithItsFramesTrajectoriesAndSettings()
	{
		string path = TestMedia.WriteAvi("saved.avi", clip, true);
		SIFTFlowExtractor motion = (SIFTFlowExtractor)Process(Open(path));
		motion.renderer.incomingMatchesOpacity = 0.25f;
		VideoMotionFactory.SaveMotion(motion, path + ".motion");
		// overrideFilename is cleared before loading, and the asserts then expect the path stored
		// with the motion.
		VideoFileSource.overrideFilename = null;
		// Both the file round trip and the in-memory serialize/deserialize round trip must give a
		// fully processed motion. Its trajectory from frame 2 must match the original's, vertex by
		// vertex, in X.
		foreach (SIFTFlowExtractor loaded in new[] {
			(SIFTFlowExtractor)VideoMotionFactory.LoadMotion(path + ".motion"),
			(SIFTFlowExtractor)VideoMotionFactory.DeserializeMotion(VideoMotionFactory.SerializeMotion(motion)) })
		{
			Assert.True(loaded.IsFullyProcessed());
			Assert.Equal(path, ((VideoFileSource)loaded.VideoFrames).VideoSource);
			Assert.Equal(0.25f, loaded.renderer.incomingMatchesOpacity);
			Curves.Curve before = motion.GetMotionTrajectory(2, SquareCentre(2), int.MaxValue, bounds);
			Curves.Curve after = loaded.GetMotionTrajectory(2, SquareCentre(2), int.MaxValue, bounds);
			Assert.Equal(before.VerticesCount(), after.VerticesCount());
			for (int i = 0; i < before.VerticesCount(); i++)
				Assert.Equal(before.VertexAt(i).X, after.VertexAt(i).X);
		}
	}

	[Fact]
	public void AutosaveFromTheProcessingThreadLetsProcessingGoOn()
	{
		string path = TestMedia.WriteAvi("autosave.avi", clip, false);
		BasicMotionExtractor motion = (BasicMotionExtractor)VideoMotionFactory.GetMotion(Open(path));
		int processedEvents = 0;
		// On the fourth Processed event the handler stops, saves and restarts from the processing
		// thread. Processing must still reach the end with one event per frame, and the saved file
		// must hold the 4 frames done at that moment.
		motion.Processed += frame =>
		{
			if (++processedEvents != 4) return;
			// As the player's autosave does, on the processing thread itself.
			motion.StopProcessing();
			VideoMotionFactory.SaveMotion(motion, path + ".motion");
			motion.StartProcessing();
		};
		motion.StartProcessing();
		Assert.True(TestMedia.WaitFor(motion.IsFullyProcessed));
		Assert.Equal(clip.Length, processedEvents);
		VideoFileSource.overrideFilename = null;
		Assert.Equal(4, ((BasicMotionExtractor)VideoMotionFactory.LoadMotion(path + ".motion")).GetFramesProcessed());
	}

	[Fact]
	public void StopFromAnotherThreadDuringTheAutosaveEndsProcessing()
	{
		string path = TestMedia.WriteAvi("autostop.avi", clip, false);
		BasicMotionExtractor motion = (BasicMotionExtractor)VideoMotionFactory.GetMotion(Open(path));
		// inAutosave tells this thread that the handler is inside its stop/save step, and
		// stopAsked holds the handler until this thread has asked to stop too.
		ManualResetEvent inAutosave = new ManualResetEvent(false), stopAsked = new ManualResetEvent(false);
		motion.Processed += frame =>
		{
			if (frame != 3) return;
			motion.StopProcessing();
			inAutosave.Set();
			stopAsked.WaitOne();
			VideoMotionFactory.SaveMotion(motion, path + ".motion");
			motion.StartProcessing();
		};
		motion.StartProcessing();
		inAutosave.WaitOne();
		// As the player's Close does, on the window's thread.
		motion.StopProcessing();
		stopAsked.Set();
		// The handler's own StartProcessing after the save must not win over the stop asked here,
		// so only frames 0 to 3 may be done.
		motion.EnsureProcessingStopped();
		Assert.Equal(4, motion.GetFramesProcessed());
	}

	[Fact]
	public void StoppedProcessingResumesWithoutProcessingFramesAgain()
	{
		BasicMotionExtractor motion = (BasicMotionExtractor)VideoMotionFactory.GetMotion(Open(TestMedia.WriteAvi("resume.avi", clip, false)));
		List<int> frames = new List<int>();
		// frames is locked because Processed runs on the processing thread. Stopping at frame 3
		// leaves work for the restart.
		motion.Processed += frame => { lock (frames) frames.Add(frame); if (frame == 3) motion.StopProcessing(); };
		bool stopped = false;
		motion.ProcessingStopped += () => stopped = true;
		motion.StartProcessing();
		Assert.True(TestMedia.WaitFor(() => stopped));
		Assert.False(motion.IsFullyProcessed());
		motion.StartProcessing();
		Assert.True(TestMedia.WaitFor(motion.IsFullyProcessed));
		// Sorted, the frames must be exactly 0..11, each once, so nothing done before the stop is
		// processed again.
		Assert.Equal(Enumerable.Range(0, clip.Length), frames.OrderBy(f => f));
	}

	[Fact]
	public void VideoFileSourceReadsAvisAndTellsWhyOthersFail()
	{
		foreach (bool mjpeg in new[] { false, true })
		{
			VideoFileSource source = Open(TestMedia.WriteAvi(mjpeg ? "read.mjpg.avi" : "read.avi", clip, mjpeg));
			Assert.True(source.OK, source.ErrorMessage);
			Assert.Equal(new[] { TestMedia.W, TestMedia.H, clip.Length }, new[] { source.Width, source.Height, source.Length });
			// A pixel 2 px inside the square at frame 5 is compared. R and G may differ by up to
			// 60 in sum, since Motion-JPEG is lossy.
			Color expected = clip[5].GetPixel(TestMedia.SquareAt(5).X + 2, TestMedia.SquareAt(5).Y + 2), actual = source.GetFrameBitmap(5).GetPixel(TestMedia.SquareAt(5).X + 2, TestMedia.SquareAt(5).Y + 2);
			Assert.True(Math.Abs(expected.R - actual.R) + Math.Abs(expected.G - actual.G) < 60, expected + " " + actual);
			// One past the last frame gives null.
			Assert.Null(source.quicklyGetFrame(clip.Length));
		}
		// A frame that can't be decoded is null, and the others still buffer to the end.
		string damaged = TestMedia.WriteAvi("damaged.avi", clip, true);
		byte[] bytes = File.ReadAllBytes(damaged);
		// ISO-8859-1 maps each byte to one char, so string indices are byte offsets.
		string chunks = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(bytes);
		int chunk = -1;
		// The sixth "00dc" match is taken as frame 5's chunk. Clearing 400 bytes after its 8-byte
		// header removes the FF D8 start, so AviFile.DecodeJpeg gives null for that frame.
		for (int i = 0; i <= 5; i++)
			chunk = chunks.IndexOf("00dc", chunk + 1, StringComparison.Ordinal);
		Array.Clear(bytes, chunk + 8, 400);
		File.WriteAllBytes(damaged, bytes);
		VideoFileSource broken = Open(damaged);
		Assert.Null(broken.GetFrameBitmap(5));
		bool finished = false;
		broken.BufferUpdated += (s, e) => finished |= e.label == "finished";
		// Buffering must still reach its "finished" event, frame 6 after the damaged frame must
		// load, and processing must get through the whole clip.
		broken.StartBuffering();
		Assert.True(TestMedia.WaitFor(() => finished));
		Assert.NotNull(broken.quicklyGetFrame(6));
		Process(broken);
		string text = Path.Combine(TestMedia.Dir, "text.avi");
		// The 11-byte text is shorter than 12 bytes, which matches AviFile.Open's "Not an AVI
		// file" case, and a missing path matches its constructor's "File not found" message.
		File.WriteAllText(text, "not a video");
		VideoFileSource bad = Open(text);
		Assert.False(bad.OK);
		Assert.Contains("Not an AVI", bad.ErrorMessage);
		Assert.Contains("not found", Open(Path.Combine(TestMedia.Dir, "missing.avi")).ErrorMessage);
	}

	[Fact]
	public void SourceBuffersEveryFrameAndPlaysUpToTheLast()
	{
		VideoFileSource source = Open(TestMedia.WriteAvi("play.avi", clip, false));
		List<string> buffered = new List<string>();
		// A seek that ends buffering right after its last frame still leaves "finished" to come, once.
		source.BufferUpdated += (s, e) => { lock (buffered) buffered.Add(e.label + e.Frame); if (e.Frame == clip.Length - 1) source.SeekFrame(0, false); };
		source.SeekFrame(0, true);
		Assert.True(TestMedia.WaitFor(() => !source.FramesLeftToBuffer()));
		source.SeekFrame(0, true);
		Assert.True(TestMedia.WaitFor(() => buffered.Contains("finished-1")));
		source.SeekFrame(1, true);
		Thread.Sleep(100);
		// One entry per frame plus the single "finished-1" gives 13; the later seeks to frames
		// already buffered add none.
		Assert.Equal(clip.Length + 1, buffered.Count);
		Assert.False(source.FramesLeftToBuffer());
		List<int> shown = new List<int>();
		source.NewFrame += (s, e) => { lock (shown) shown.Add(e.CurrentPos); };
		// The playback speed is static, so it is set back to 1 after the run.
		VideoFileSource.setPlaybackSpeed(4);
		// Starting at 6, the shown positions must begin at 6, end at 11 and never go backwards.
		source.Start(6);
		Assert.True(TestMedia.WaitFor(() => !source.Running));
		VideoFileSource.setPlaybackSpeed(1);
		Assert.Equal(6, shown.First());
		Assert.Equal(clip.Length - 1, shown.Last());
		Assert.Equal(shown.OrderBy(f => f), shown);
	}
}
