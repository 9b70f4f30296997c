/*
 * Drives dmPlayer windows on the shared UI thread from TestMedia, using small AVI clips of a
 * moving square and reaching private fields and handlers by reflection through Get and Call. Open
 * shows a player, opens a clip and waits until motion extraction is complete and buffering has
 * finished, so later steps start from a settled player. Screen maps video coordinates through the
 * player's frameSize rectangle, and Mouse and Key pass synthetic events straight to the named
 * handlers. Option and batch windows are read from static fields, so their settings persist from
 * one test to the next.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using VideoMotion;
using VideoMotion.SIFTFlow;
using VideoSource;
using Xunit;
using static TestMedia;

// The player, driven through its own handlers as a user's input reaches them.
public class PlayerTests
{
	/// <summary>
	/// Built once when the class initializes and shared by the tests that need no special frames;
	/// WriteAvi only reads these bitmaps.
	/// </summary>
	static readonly Bitmap[] clip = MovingSquare(12);

	/// <summary>
	/// Shows a player, opens the file and blocks until the motion is complete; if that takes longer
	/// than WaitFor's limit, Assert.True fails the test.
	/// </summary>
	static dmPlayer.dmPlayer Open(string path)
	{
		dmPlayer.dmPlayer p = new dmPlayer.dmPlayer();
		p.Show();
		p.OpenVideoSource(path);
		// The type pattern also guards against Motion still being null while the file opens.
		Assert.True(WaitFor(() => p.Motion is IVideoMotionExtractor m && m.IsFullyProcessed() && !Source(p).FramesLeftToBuffer()));
		p.Refresh();
		return p;
	}

	static VideoFileSource Source(dmPlayer.dmPlayer p)
	{
		// The cast throws if the private field holds anything other than a VideoFileSource.
		return (VideoFileSource)Get(p, "fileSource");
	}

	static float Frame(dmPlayer.dmPlayer p)
	{
		return (float)Get(p, "frameFloatIndex");
	}

	// The on-screen point of a point of the video.
	static Point Screen(dmPlayer.dmPlayer p, float x, float y)
	{
		// Scales from the W×H video into the drawn frame, e.g. frameSize (20, 30, 320, 240) and
		// video point (50, 60) give (20 + 50·2, 30 + 60·2) = (120, 150); the int casts truncate.
		RectangleF frame = (RectangleF)Get(p, "frameSize");
		return new Point((int)(frame.X + x * frame.Width / W), (int)(frame.Y + y * frame.Height / H));
	}

	static Point OnSquare(dmPlayer.dmPlayer p, int frame)
	{
		// The square's centre in a frame, e.g. frame 8 has its corner at (42, 40), so the centre
		// is (62, 60) in video coordinates.
		return Screen(p, SquareAt(frame).X + Side / 2, SquareAt(frame).Y + Side / 2);
	}

	static void Mouse(dmPlayer.dmPlayer p, string what, Point at, MouseButtons button = MouseButtons.Left)
	{
		// The handler name is built from the suffix, so "Down" calls dmPlayer_MouseDown; the event
		// has a click count of 1 and no wheel delta.
		Call(p, "dmPlayer_Mouse" + what, p, new MouseEventArgs(button, 1, at.X, at.Y, 0));
	}

	static void Key(dmPlayer.dmPlayer p, Keys key)
	{
		Call(p, "dmPlayer_KeyDown", p, new KeyEventArgs(key));
	}

	/// <summary>
	/// The menu item is found by its field name on the owner, and PerformClick raises its Click
	/// event as a user click would.
	/// </summary>
	static void Click(object owner, string menuItem)
	{
		((ToolStripMenuItem)Get(owner, menuItem)).PerformClick();
	}

	[Fact]
	public void StartShowsTheMainWindowWithItsMenus()
	{
		OnUI(() =>
		{
			using (dmPlayer.dmPlayer p = new dmPlayer.dmPlayer())
			{
				p.Show();
				Assert.True(WaitFor(() => p.Visible));
				Assert.Equal(new[] { "&File", "&Options" }, p.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));
				ToolStripItemCollection file = ((ToolStripMenuItem)p.MainMenuStrip.Items[0]).DropDownItems;
				Assert.Equal(new[] { "&Open...", "&Close", "", "&Quit" }, file.Cast<ToolStripItem>().Select(i => i.Text));
				p.Close();
			}
		});
	}

	[Fact]
	public void OpenedVideoIsProcessedSavedAndReopenedFromItsMotion()
	{
		OnUI(() =>
		{
			// One real clip and one text file with a video extension, used to check how an
			// unreadable file is handled.
			string path = WriteAvi("open.avi", MovingSquare(24), false), text = Path.Combine(Dir, "notavideo.avi");
			File.WriteAllText(text, "not a video");
			dmPlayer.dmPlayer p = new dmPlayer.dmPlayer();
			p.Show();
			// A file that can't be read gives a message box and leaves the window as it was.
			Size size = p.Size;
			bool dismissed = false;
			// A Windows Forms timer ticks through this thread's message loop, so it can fire while
			// a modal dialog waits inside OpenVideoSource; it closes any modal form that is open
			// and records that it did.
			Timer dismiss = new Timer { Interval = 200, Enabled = true };
			// ToList copies the modal forms first, because closing them changes
			// Application.OpenForms during the loop.
			dismiss.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) { f.Close(); dismissed = true; } };
			p.OpenVideoSource(text);
			Assert.True(WaitFor(() => dismissed));
			dismiss.Dispose();
			Assert.Equal(size, p.Size);
			p.OpenVideoSource(path);
			// Stepping while the clip buffers (slowed here) leaves it to buffer and be processed.
			p.BeginInvoke(new MethodInvoker(() =>
			{
				Source(p).BufferUpdated += (s, e) => System.Threading.Thread.Sleep(10);
				Key(p, Keys.Right);
				Key(p, Keys.Left);
			}));
			bool statusShown = false;
			ToolStripStatusLabel status = (ToolStripStatusLabel)Get(p, "toolStripStatusLabel1");
			// The |= latches the processing status once it has been seen on any poll, while full
			// processing must hold on the same poll.
			Assert.True(WaitFor(() => (statusShown |= status.Text.StartsWith("Processing frame")) && ((IVideoMotionExtractor)p.Motion).IsFullyProcessed()));
			Assert.Equal("dimP - open.avi", p.Text);
			// With fixed window size off, the frame is drawn at the clip's own width of W = 160.
			Assert.Equal(W, ((RectangleF)Get(p, "frameSize")).Width);
			// Saved every 20 processed frames, and on close.
			Assert.True(File.Exists(path + ".motion"));
			Click(p, "closeToolStripMenuItem");
			Assert.Null(p.Motion);
			VideoFileSource.overrideFilename = null;
			// Loading the saved file on its own shows that the motion written on Close covers
			// every frame.
			Assert.True(((IVideoMotionExtractor)VideoMotionFactory.LoadMotion(path + ".motion")).IsFullyProcessed());

			Click(p, "autoPlayToolStripMenuItem");
			// Reopening with auto play turned on finds the saved motion: it is complete as soon as
			// it exists, and the VCR bar starts in play mode.
			p.OpenVideoSource(path);
			Assert.True(WaitFor(() => p.Motion != null));
			Assert.True(((IVideoMotionExtractor)p.Motion).IsFullyProcessed());
			Assert.True(((dmPlayer.vcrbox)Get(p, "vcr")).GetPlayMode());
			Click(p, "autoPlayToolStripMenuItem");
			// Nothing was processed since the last save: Close still closes the file.
			VideoFileSource reopened = Source(p);
			Click(p, "closeToolStripMenuItem");
			Assert.False(reopened.OK);
			p.Close();
		});
	}

	[Fact]
	public void VcrBarPlaysStopsSeeksAndStepsFrames()
	{
		OnUI(() =>
		{
			dmPlayer.dmPlayer p = Open(WriteAvi("vcr.avi", clip, false));
			dmPlayer.vcrbox vcr = (dmPlayer.vcrbox)Get(p, "vcr");
			// The play and stop buttons are hit at fixed offsets from the bar's origin.
			Point play = new Point((int)vcr.X + 12, (int)vcr.Y + 14), stop = new Point(play.X + 26, play.Y);
			Mouse(p, "Down", play);
			Mouse(p, "Up", play);
			Assert.True(vcr.GetPlayMode());
			// The seek cursor follows playback, which stops at the last frame.
			Assert.True(WaitFor(() => !vcr.GetPlayMode()));
			// With 12 frames, playback ends on frame 11 with the cursor at its full position of 1.
			Assert.Equal(clip.Length - 1, Frame(p));
			Assert.Equal(1, vcr.CursorPosition);
			Mouse(p, "Down", stop);
			Mouse(p, "Up", stop);
			Assert.True(WaitFor(() => Frame(p) == 0));
			// A click at 60% of the bar's width; 11 × 0.6 ≈ 6.6, and the 4 to 8 range leaves room
			// for the bar's own mapping.
			Point bar = new Point((int)(vcr.X + vcr.Width * 0.6), (int)(vcr.Y + vcr.Height / 2));
			Mouse(p, "Down", bar);
			Mouse(p, "Up", bar);
			Assert.InRange(Frame(p), 4, 8);
			Assert.Equal((clip.Length - 1) * vcr.CursorPosition, Frame(p), 3);
			Key(p, Keys.Right);
			// Right moves to the next whole frame and Left to the one before it, e.g. from 6.6 to
			// 7 and then back to 6.
			Assert.Equal(Math.Floor((clip.Length - 1) * vcr.CursorPosition) + 1, Frame(p));
			Key(p, Keys.Left);
			Assert.Equal(Math.Floor((clip.Length - 1) * vcr.CursorPosition), Frame(p));
			p.Close();
		});
	}

	[Fact]
	public void DraggingAMovingThingScrubsAlongItsPathAndSpringsBack()
	{
		OnUI(() =>
		{
			dmPlayer.dmPlayer p = Open(WriteAvi("drag.avi", clip, false));
			// Pressing on the square in frame 0 builds the smoothed motion curve that the drag
			// follows.
			Mouse(p, "Down", OnSquare(p, 0));
			Assert.NotNull(Get(p, "smoothCurve"));
			for (int f = 1; f <= 8; f++)
			{
				// Each move puts the pointer on the square's centre a frame further on; the
				// Refresh repaints before the next move.
				Mouse(p, "Move", OnSquare(p, f));
				p.Refresh();
			}
			Assert.InRange(Frame(p), 7, 9);
			Mouse(p, "Up", OnSquare(p, 8));
			// Releasing starts an animation; the test waits until it has finished and the player
			// rests on a whole frame.
			Assert.True(WaitFor(() => ((AnimationLib.AnimationManager)Get(p, "aniManager")).Count == 0));
			Assert.True(WaitFor(() => Frame(p) == Math.Round(Frame(p))));
			// "Clip long curves" keeps the stretch of the given length centred on the frame.
			Curves.Curve line = new Curves.Curve();
			// A straight 101-vertex curve from x = 0 to x = 1000 in 10 px steps, each vertex
			// tagged with its index.
			for (int i = 0; i <= 100; i++)
				line.Add(10 * i, 0, i);
			// Reflection copies a by-ref argument back into the args array, so the clipped curve
			// is read from args[0].
			object[] args = { line, 50f, 400f };
			Call(p, "clipCurve", args);
			line = (Curves.Curve)args[0];
			// Length 400 centred on index 50 (x = 500) keeps x from 500 − 200 = 300 to 500 + 200 =
			// 700.
			Assert.Equal(300, line.VertexAt(0).X, 3);
			Assert.Equal(700, line.VertexAt(line.VerticesCount() - 1).X, 3);
			p.Close();
		});
	}

	[Fact]
	public void HoverHintsTellMovingThingsFromStillOnes()
	{
		OnUI(() =>
		{
			dmPlayer.dmPlayer p = Open(WriteAvi("hover.avi", clip, false));
			Click(p, "hoverHintsToolStripMenuItem");
			Mouse(p, "Move", OnSquare(p, 0), MouseButtons.None);
			Assert.True((bool)Get(p, "significantMotion"));
			// In video coordinates (130, 100) the square never reaches this point: its bottom edge
			// stays at y 80 and its right edge reaches only x 94 by frame 11.
			Mouse(p, "Move", Screen(p, 130, 100), MouseButtons.None);
			Assert.False((bool)Get(p, "significantMotion"));
			Click(p, "hoverHintsToolStripMenuItem");
			p.Close();
		});
	}

	[Fact]
	public void SearchFromAStillSpotFindsTheFrameWhereSomethingMovesThere()
	{
		OnUI(() =>
		{
			// A still scene, then a cut to the square's scene: tracking a spot stops at the cut.
			Bitmap[] frames = MovingSquare(12);
			Random rnd = new Random(3);
			// Frames 0 to 3 become one still field of random red 5 px blocks (frames 1 to 3 copy
			// frame 0's red channel), and frame 4 cuts to the square's scene.
			for (int f = 0; f < 4; f++)
				using (Graphics g = Graphics.FromImage(frames[f] = new Bitmap(W, H)))
					for (int x = 0; x < W; x += 5)
						for (int y = 0; y < H; y += 5)
							g.FillRectangle(new SolidBrush(Color.FromArgb(f == 0 ? rnd.Next(256) : frames[0].GetPixel(x, y).R, 0, 0)), x, y, 5, 5);
			dmPlayer.dmPlayer p = Open(WriteAvi("search.avi", frames, false));
			Click(p, "enableSearchToolStripMenuItem");
			Mouse(p, "Down", OnSquare(p, 8));
			Mouse(p, "Up", OnSquare(p, 8));
			Assert.True(WaitFor(() => (float)Get(p, "testAlpha") == 1));
			// The square covers x 62 in frames 4 to 13, and frame 4 is the first after the cut, so
			// the frame found falls between 4 and frame 8, where the click was made.
			Assert.InRange((int)Get(p, "queryFrame"), 4, 8);
			Assert.NotNull(Get(p, "testBmp"));
			// Where nothing ever moves, the search runs to the last frame and finds nothing.
			Mouse(p, "Down", Screen(p, 140, 110));
			Mouse(p, "Up", Screen(p, 140, 110));
			Assert.True(WaitFor(() => !((System.Threading.Thread)Get(p, "queryThread")).IsAlive));
			Assert.Null(Get(p, "testBmp"));
			Click(p, "enableSearchToolStripMenuItem");
			p.Close();
		});
	}

	[Fact]
	public void DroppedFilesAreProcessedOneAfterAnother()
	{
		OnUI(() =>
		{
			// Short clips: processing ends about when buffering does, and both tell the batch.
			Bitmap[] frames = clip.Take(3).ToArray();
			// The first clip is uncompressed and the other two are Motion-JPEG, so both decoders
			// are used in the batch.
			string a = WriteAvi("batch1.avi", frames, false), b = WriteAvi("batch2.avi", frames, true), c = WriteAvi("batch3.avi", frames, true);
			dmPlayer.dmPlayer p = new dmPlayer.dmPlayer();
			p.Show();
			DataObject drop = new DataObject(DataFormats.FileDrop, new[] { a, b, c });
			// The drop goes straight to the DragDrop handler, with a FileDrop payload listing the
			// three paths in order.
			Call(p, "dmPlayer_DragDrop", p, new DragEventArgs(drop, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
			dmPlayer.BatchProcessingList batch = (dmPlayer.BatchProcessingList)Get(typeof(dmPlayer.dmPlayer), "batchWindow");
			Assert.True(batch.Visible);
			ListView list = (ListView)Get(batch, "listView");
			Assert.True(WaitFor(() => p.Motion != null && ((VideoFileSource)p.Motion.VideoFrames).VideoSource == c && ((IVideoMotionExtractor)p.Motion).IsFullyProcessed()));
			Assert.True(WaitFor(() => list.Items.Cast<ListViewItem>().All(i => i.SubItems[1].Text == "100 %")));
			Click(p, "closeToolStripMenuItem");
			// WriteAvi deletes any older .motion file, so each one found here was written during
			// this test.
			Assert.True(File.Exists(a + ".motion") && File.Exists(b + ".motion") && File.Exists(c + ".motion"));
			batch.ClearFiles();
			p.Close();
		});
	}

	[Fact]
	public void SiftConfigDrawsTheOverlayAndKeepsMarkers()
	{
		OnUI(() =>
		{
			dmPlayer.dmPlayer p = Open(WriteAvi("sift.avi", clip, false));
			SIFTConfig config = (SIFTConfig)Get(typeof(dmPlayer.dmPlayer), "siftOptionsWindow");
			Key(p, Keys.C);
			Assert.True(config.Visible);
			SIFTFlowExtractor motion = (SIFTFlowExtractor)p.Motion;
			TextBox flow = (TextBox)Get(config, "flowArrowsOpacityText");
			// Text that does not parse as a number leaves the last valid opacity of 0.7 in place.
			flow.Text = "0.7";
			flow.Text = "not a number";
			Assert.Equal(0.7f, motion.renderer.flowArrowsOpacity);
			Bitmap overlay = new Bitmap(W, H);
			using (Graphics g = Graphics.FromImage(overlay))
			{
				g.Clear(Color.White);
				// Paints frame 3 over a white bitmap at the video's own size, with no markers.
				motion.Paint(g, 3, new RectangleF(0, 0, W, H), Point.Empty, new Point[0], new float[0]);
			}
			// The outgoing matches are drawn red over the dimmed picture.
			Assert.Contains(Enumerable.Range(0, W * H).Select(i => overlay.GetPixel(i % W, i / W)), c => c.R > c.G + 60);
			Mouse(p, "Move", OnSquare(p, 0), MouseButtons.None);
			// With the pointer over the square, Space adds one marker and Escape clears them all.
			Key(p, Keys.Space);
			Assert.Single((ArrayList)Get(p, "markers"));
			Key(p, Keys.Escape);
			Assert.Empty((ArrayList)Get(p, "markers"));
			Key(p, Keys.C);
			Assert.False(config.Visible);
			p.Close();
		});
	}

	[Fact]
	public void OptionAndBatchWindowsClosedWithTheirBoxShowAgain()
	{
		OnUI(() =>
		{
			dmPlayer.dmPlayer p = new dmPlayer.dmPlayer();
			p.Show();
			Form options = (Form)Get(typeof(dmPlayer.dmPlayer), "captureOptionsWindow");
			// The capture options window is opened, closed with its box and then shown again from
			// the menu.
			Key(p, Keys.S);
			options.Close();
			Click(p, "screenCaptureToolStripMenuItem");
			Assert.True(options.Visible);
			Key(p, Keys.S);
			dmPlayer.BatchProcessingList batch = (dmPlayer.BatchProcessingList)Get(typeof(dmPlayer.dmPlayer), "batchWindow");
			// Files added after the batch window has been closed and cleared make it visible
			// again.
			batch.AddFile("one.avi");
			batch.AddFile("two.avi");
			batch.Close();
			batch.ClearFiles();
			batch.AddFile("one.avi");
			batch.AddFile("two.avi");
			Assert.True(batch.Visible);
			batch.ClearFiles();
			p.Close();
		});
	}

	[Fact]
	public void ScreenCaptureOptionsApplyAsTheyAreEdited()
	{
		OnUI(() =>
		{
			// Edits are made without a player open; the settings land in VideoFileSource's static
			// fields at once.
			dmPlayer.ScreenCaptureOptions options = (dmPlayer.ScreenCaptureOptions)Get(typeof(dmPlayer.dmPlayer), "captureOptionsWindow");
			((TextBox)Get(options, "playbackSpeedText")).Text = "2.5";
			((TextBox)Get(options, "maxDownsamplingText")).Text = "3";
			((CheckBox)Get(options, "fakePointerCheck")).Checked = false;
			((TextBox)Get(options, "fixedWindowWidthText")).Text = "200";
			((CheckBox)Get(options, "fixedWindowSizeCheck")).Checked = true;
			Assert.Equal(2.5f, (float)Get(typeof(VideoFileSource), "playbackSpeed"));
			Assert.Equal(3, (int)Get(typeof(VideoFileSource), "maxDownsampling"));
			Assert.Same(dmPlayer.vcrbox.cursorSmallBmp, dmPlayer.vcrbox.cursorBmp);
			dmPlayer.dmPlayer p = Open(WriteAvi("capture.avi", clip, false));
			// A fixed window width of 200 overrides the clip's own width of 160.
			Assert.Equal(200, ((RectangleF)Get(p, "frameSize")).Width);
			p.Close();
			((TextBox)Get(options, "playbackSpeedText")).Text = "1.0";
			((TextBox)Get(options, "maxDownsamplingText")).Text = "20";
			((CheckBox)Get(options, "fakePointerCheck")).Checked = true;
			((CheckBox)Get(options, "fixedWindowSizeCheck")).Checked = false;
			Assert.Same(dmPlayer.vcrbox.cursorBigBmp, dmPlayer.vcrbox.cursorBmp);
		});
	}
}
