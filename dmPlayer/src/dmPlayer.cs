/*
 * A WinForms player that buffers an AVI, gets per-frame motion for it through an IVideoMotion, and
 * lets the user move through time by dragging a point along the motion trajectory under the
 * pointer. Opening is posted onto the window's thread, closes and saves the previous file, then
 * either rebuilds the source from a sidecar .motion file or builds a new VideoFileSource, and
 * wires the source, extractor and toolbar events back into this form. Buffering, processing and
 * search threads report through those events, while the form holds the shared frame state
 * (frameFloatIndex, frameBefore, frameAfter, offsets, alphas) that Paint composes on every
 * repaint. A mouse down computes the trajectory and starts a drag, each move maps the pointer onto
 * the curve and jumps to that fractional frame, and mouse up runs a spring-back animation whose
 * end callback resumes or re-seeks playback. Dropped files form a batch queue that advances once
 * per fully processed file.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using VideoSource;
using Curves;
using Utils;
using VideoMotion;
using VideoMotion.SIFTFlow;
using AnimationLib;
using Curves.Dragging;
using Point = System.Drawing.Point;

namespace dmPlayer
{
	[Serializable()]
    public class dmPlayer : System.Windows.Forms.Form
    {
        #region SMALL UTILS
        /// <summary>
        /// Win32 call used by dmPlayer_DragDrop to turn each dropped name into its long form; the
        /// result is written into the StringBuilder, whose capacity is passed as the buffer length.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetLongPathName([MarshalAs(UnmanagedType.LPTStr)] string path,
        [MarshalAs(UnmanagedType.LPTStr)] StringBuilder longPath, int longPathLength);

        /// <summary>
        /// Playback, buffering, processing and search threads repaint the window too. Under Mono,
        /// invalidating this double-buffered window from another thread corrupts its invalid
        /// region, so their repaints are posted to the window's own thread; a window already gone
        /// has nothing to repaint.
        /// </summary>
        public new void Invalidate()
        {
            // On the window's own thread the repaint is immediate; because this hides
            // Control.Invalidate with new, only calls made through a dmPlayer-typed reference take
            // this route.
            if (!InvokeRequired)
                base.Invalidate();
            else
                try
                {
                    // BeginInvoke needs a window handle, so the handle test and the catch together
                    // cover a window torn down before or while the repaint is posted.
                    if (IsHandleCreated)
                        BeginInvoke(new MethodInvoker(base.Invalidate));
                }
                catch (InvalidOperationException) { }
        }
        #endregion

        #region MEMBERS

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem1;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem stabilizeBackgroundToolStripMenuItem;
        private ToolStripMenuItem viewMotionFieldToolStripMenuItem;
        private ToolStripMenuItem clipnFilterCurveToolStripMenuItem;
        private ToolStripMenuItem enableSearchToolStripMenuItem;
        private ToolStripMenuItem loadMotionToolStripMenuItem1;
        private ToolStripMenuItem saveMotionToolStripMenuItem1;

        /// <summary>
        /// Loaded from the working directory when the form is constructed; a missing file makes
        /// Image.FromFile throw, so the form cannot be created. The wheel spins while a search runs
        /// and bg is centred when no file is open.
        /// </summary>
        private Bitmap wheel = (Bitmap)Image.FromFile("wheel.png" , true);
		private Bitmap bg = (Bitmap)Image.FromFile("bg.png" , true);
		private OpenFileDialog ofd;
		private VideoFileSource fileSource;
		private AnimationManager aniManager = new AnimationManager();
		/// <summary>
		/// Ratio of displayed frame width to source width; reset to 1 on open and recomputed by
		/// _resize, e.g. a 320-pixel-wide source stretched to 480 gives 1.5, which updateSize then
		/// keeps when the status strip appears or disappears.
		/// </summary>
		private float userRelativeSize = 1.0f;

		/// <summary>
		/// Static, so the batch queue of dropped files outlives each opened video;
		/// CheckNextFileToProcess and dmPlayer_Refresh report progress to it.
		/// </summary>
		private static BatchProcessingList batchWindow = new BatchProcessingList();
        private ToolStripMenuItem disengageToolStripMenuItem;
        private ToolStripMenuItem closeToolStripMenuItem;
        private ToolStripMenuItem backgroundTrailToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem autoPlayToolStripMenuItem;
        private ToolStripMenuItem highProcessingPriorityToolStripMenuItem;
        private ToolStripMenuItem hoverHintsToolStripMenuItem;
        private ToolStripMenuItem noneToolStripMenuItem;
        private ToolStripMenuItem mildToolStripMenuItem;
        private ToolStripMenuItem strongToolStripMenuItem;
        private ToolStripMenuItem frameTransitionToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem sIFTToolStripMenuItem;
        private ToolStripMenuItem screenCaptureToolStripMenuItem;

        /// <summary>
        /// captureOptionsWindow supplies fakePointer, fixedWindowSize and videoOpacity;
        /// siftOptionsWindow's visibility gates motion-field painting and marker placement, and it
        /// receives the SIFTFlowExtractor when one is opened.
        /// </summary>
        private static ScreenCaptureOptions captureOptionsWindow = new ScreenCaptureOptions();
        private static SIFTConfig siftOptionsWindow = new SIFTConfig();

        // Pointer emulation
        private static Bitmap pointerMoveBmp = (Bitmap)Image.FromFile("pointer-move-big.png" , true);
        /// <summary>
        /// The pointer image is drawn with its top-left corner 15 px left of and 5 px above
        /// mousePos.
        /// </summary>
        private static int pointerMoveXOffset = 15;
        private static int pointerMoveYOffset = 5;

        private static Bitmap pointerDragBmp = (Bitmap)Image.FromFile("pointer-drag-big-caption.png" , true);
        private static int pointerDragXOffset = 15;
        private static int pointerDragYOffset = 5;
		/// <summary>
		/// (0,0) doubles as the "pointer not in the window" value, so a real pointer exactly at
		/// client (0,0) is treated as absent by Paint and the Space-key marker.
		/// </summary>
		public static Point NO_POS = new Point(0 , 0);
		/// <summary>
		/// frameBeforeIndex is the integer frame shown underneath, frameAfterIndex the next one,
		/// and frameFloatIndex the fractional position, -1 until a frame arrives. For 12.25, frames
		/// 12 and 13 are shown with frame 13 at weight 0.25.
		/// </summary>
		private int frameBeforeIndex = -1;
		private int frameAfterIndex = -1;
		private float frameFloatIndex = -1;

		// main rendering rectangle
		private RectangleF frameSize = RectangleF.Empty;
		/// <summary>
		/// bgBmp is a third-size trail buffer created when frame 0 is buffered; auxG draws into it
		/// on mouse down and in QuickJumpToFrame.
		/// </summary>
		private Bitmap bgBmp;
		private Graphics auxG;
		private Point originalLocation;
		private Size originalSize;
		/// <summary>
		/// Autosave interval for dmPlayer_Refresh: with 20, the motion is saved when 20, 40, 60
		/// frames have been processed since open.
		/// </summary>
		private int autoSaveEachProcessedFrame = 20;
		
		// Background alignment zooms
		private Bitmap frameAfter;	// Direct access to source frame.
		private Bitmap frameBefore;	// Direct access to source frame.
		/// <summary>
		/// Blend weight of frameAfter in 0..1, i.e. the fractional part of the current frame
		/// position.
		/// </summary>
		private float frameAfterAlpha = 0;
		/// <summary>
		/// Not reset by the autosave, so the modulo test keeps firing at each multiple of 20;
		/// CloseFile saves whenever it is positive and _OpenVideoSource zeroes it.
		/// </summary>
		private int framesProcessedSinceLastSave;
		
		// Hot pixel
		private bool mouseInsideWindow = false;
		/// <summary>
		/// Read by Paint for the fake pointer and by the motion field renderer and the Space key
		/// for markers.
		/// </summary>
		private Point mousePos = NO_POS;

        // Point markers
        private ArrayList markers = new ArrayList();
        /// <summary>
        /// Parallel to markers: Space adds to both and Escape clears both, and Paint converts each
        /// to an array, so they must stay the same length.
        /// </summary>
        private ArrayList marker_frames = new ArrayList();

		// VCR mini-toolbar
		private vcrbox vcr = new vcrbox();

		// Actual on-screen rectangles ( absolute coordinates )
		private RectangleF frameBeforeR = RectangleF.Empty;
		/// <summary>
		/// Recomputed in each Paint from frameSize and the offsets, inset by 1 px on every side;
		/// frameBeforeR is also the hit area for mouse down and hover.
		/// </summary>
		private RectangleF frameAfterR = RectangleF.Empty;

		// Rendering properties
		private Rectangle wheelR = new Rectangle(-16 , -16 , 32 , 32);
		private Pen shadowPen = new Pen(Color.DarkGray , 3);
		/// <summary>
		/// Its colour is rewritten during each Paint with an alpha of testAlpha times 128 for the
		/// search thumbnail's shadow.
		/// </summary>
		private SolidBrush shadowBrush = new SolidBrush(Color.Black);

		// Drags
		internal ICurveDragger dragger = new Cusp3DDragger();

		// Motion query
		private Thread queryThread;
		/// <summary>
		/// The pointer point a search or hover query starts from; MouseMove overwrites it while
		/// hovering and refreshMotion sets it before starting a search.
		/// </summary>
		private PointF queryPt = PointF.Empty;
		private Curve testMotion;
		/// <summary>
		/// Rotation of the search wheel in degrees, stepped by 7 per unmatched sample and wrapped
		/// at 360; -1 hides the wheel.
		/// </summary>
		private int queryPhase = -1;
		/// <summary>
		/// Frame found by the last search, used by Paint to draw the dark-blue progress bar under
		/// the thumbnail.
		/// </summary>
		private int queryFrame = -1;

		/// <summary>
		/// localMotion is the trajectory under the pointer at mouse down; invertedGlobalMotion is
		/// the negated background trajectory shifted by frameBeforeOffset, and
		/// invertedGlobalMotionPoint is a cursor on it whose Value is set to a frame index to read
		/// the offset there.
		/// </summary>
		private Curve localMotion ;
		private Curve globalMotion ;
		private Curve invertedGlobalMotion ;
		private Curves.Point invertedGlobalMotionPoint;
		/// <summary>
		/// Set by hover when the trajectory under the pointer is longer than a tenth of the frame
		/// width; keeps the fake pointer fully opaque over the video.
		/// </summary>
		private bool significantMotion = false;

		private PointF mpt = PointF.Empty;
		/// <summary>
		/// Fade of the dragged curve: driven by pointer distance from the curve during a drag and
		/// by the spring-back animation's third channel from 1 to 0.
		/// </summary>
		private float localMotionAlpha = 0;
		private Brush bgBrush;

		/// <summary>
		/// hrt.millis is the clock for the drag disengage timing; meArgs keeps the mouse-down
		/// position so Paint can centre the search wheel on it.
		/// </summary>
		private HiResTimer hrt = new HiResTimer();
		private MouseEventArgs meArgs;

		/// <summary>
		/// Pixel shifts applied when drawing the two frames; set from the inverted global motion
		/// during a stabilized drag and animated back to zero by springBackFrame.
		/// </summary>
		private PointF frameBeforeOffset = PointF.Empty;
		private PointF frameAfterOffset = PointF.Empty;
		/// <summary>
		/// Smoothed, splined copy of localMotion that the dragger follows; null when the motion is
		/// too short, which also stops a drag from starting.
		/// </summary>
		private Curve smoothCurve = null;
		public IVideoMotion Motion;

		/// <summary>
		/// testBmp is a frame-sized copy of the frame a search found, shown as a thumbnail;
		/// testAlpha grows from 0 to 1 through the "query" animation.
		/// </summary>
		private Bitmap testBmp;
		private Graphics testG;
		private float testAlpha;
		private double lastNearCurveTime;

		#endregion
		#region SOURCE MANIPULATION

		public dmPlayer()
		{
			// Only the designer layout runs here; dialogs, callbacks and paint styles are set up
			// in dmPlayer_Load.
			InitializeComponent();
		}

		private void dmPlayer_Load(object sender, EventArgs e)
		{
            // Double-buffered user painting, so the composed frame layers in Paint appear in one
            // step.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			Rectangle sb = Screen.PrimaryScreen.Bounds;
			// Centres the window on the primary screen; updateSize later moves it again as it fits
			// the video.
			this.Location = new Point((sb.Width - this.Width) / 2 , (sb.Height - this.Height) / 2);
			originalLocation = Location;
			originalSize = ClientSize;
			// Register the class name of the object for compact serializer
			CompactSerialization.CompactFormatterServices.RegisterCompactType(typeof(VideoFileSource));

			// Create open file dialog
			ofd = new OpenFileDialog();
			// Only .avi files are offered, matching GetFilenames, which accepts only .avi drops.
			ofd.Filter = "AVI files (*.avi)|*.avi";
			ofd.Title = "Open movie";

			// Create a standard callback that invalidates the main form
			// everytime AnimationObject objects are updated
			_updCB = new AnimationCallback(on_upd);
			_endCB = new AnimationCallback(on_end);

			// Uses the form's background colour to clear the trail buffer before each new frame is
			// drawn into it.
			bgBrush = new SolidBrush(this.BackColor);
		}

		/// <summary>
		/// Opening is posted through OpenVideoSource, so this returns before the file is loaded.
		/// </summary>
		private void openToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// Open the standard dialog
			if (ofd.ShowDialog() != DialogResult.OK) return;
			// Open passed source file.
			OpenVideoSource(ofd.FileName);
		}

		private void SetStatus(string status)
		{
            // Status can be set from buffering and processing threads; those calls are posted and
            // may show after the caller has moved on.
            if (statusStrip1.InvokeRequired || InvokeRequired)
            {
                SetStatusDelegate d = new SetStatusDelegate(_SetStatus);
                BeginInvoke(d, new object[1] { status });
            }
            else
                _SetStatus(status);
		}
		
		/// <summary>
		/// An empty or null status hides the strip and any change of its visibility resizes the
		/// window, because updateSize adds the strip height to the window. Update forces an
		/// immediate repaint; any exception is swallowed.
		/// </summary>
		private void _SetStatus(string status)
		{
			try
			{
				if (status == null || status == "")
				{
					toolStripStatusLabel1.Text = "";

					if (statusStrip1.Visible)
					{
						statusStrip1.Visible = false;
						updateSize(false);
					}
				}
				else
				{
					toolStripStatusLabel1.Text = status;

					if (!statusStrip1.Visible)
					{
						statusStrip1.Visible = true;
						updateSize(false);
					}
				}

				toolStripStatusLabel1.Invalidate();
				Update();
			}
			catch (Exception) {}
		}
		
		public void OpenVideoSource(String strFileName)
		{
            // Always posted, even from the window's thread, so the drop handler and the batch
            // advance from worker threads return at once and the open runs later on the window's
            // thread.
            OpenDelegate d = new OpenDelegate(_OpenVideoSource);
            BeginInvoke(d, new object[1] { strFileName });
        }

		/** Open the video file in separate thread */
		private void _OpenVideoSource(String strFileName)
		{
            // With the fake pointer active the system cursor stays as it is.
            if (!captureOptionsWindow.fakePointer) Cursor = Cursors.WaitCursor;
            // Closing first saves any unsaved motion of the previous file and clears all frame
            // state before the new source is built.
            CloseFile();

			SetStatus("Loading...");

            // A sidecar motion file next to the video is reused instead of processing again;
            // overrideFilename is set to the video path first, while LoadMotionDialog sets it to
            // null.
            string motionFilename = strFileName + ".motion";
            if (File.Exists(motionFilename))
            {
                VideoFileSource.overrideFilename = strFileName;
                LoadMotion(motionFilename);
            }
            else
            {
                // Start new source
                fileSource = new VideoFileSource();
                // Frame and buffer events are attached before VideoSource is assigned.
                fileSource.NewFrame += new CameraEventHandler(source_NewFrame);
                fileSource.BufferUpdated += new EventHandler<BufferEventArgs>(fileSource_BufferUpdated);
                fileSource.VideoSource = strFileName;

                if (fileSource.OK)
                {
                    // The factory picks the motion implementation; the optional interfaces below
                    // decide which events this form receives and whether the SIFT window gets the
                    // extractor.
                    Motion = VideoMotionFactory.GetMotion(fileSource);
                    IVideoMotionExtractor Extractor = Motion as IVideoMotionExtractor;
                    if (Extractor != null)
                    {
                        Extractor.Processed += new ExtractorFrameDelegate(dmPlayer_Processed);
                        Extractor.ProcessingStarted += new ExtractorDelegate(dmPlayer_ProcessingStarted);
                        Extractor.ProcessingStopped += new ExtractorDelegate(dmPlayer_ProcessingStopped);
                    }
                    IRenderable Renderer = Motion as IRenderable;
                    if (Renderer != null)
                    {
                        Renderer.Refresh += new RenderableDelegate(dmPlayer_Refresh);
                    }
                    SIFTFlowExtractor ex = Motion as SIFTFlowExtractor;
                    if (ex != null)
                    {
                        siftOptionsWindow.SetExtractor(ex);
                    }
                    // vcr lives across files, so the handler is removed before being added to keep
                    // exactly one subscription; removing a handler that is not attached does
                    // nothing.
                    vcr.VCREvent -= new EventHandler<VCRBoxEventArgs>(vcr_VCREvent);
                    vcr.VCREvent += new EventHandler<VCRBoxEventArgs>(vcr_VCREvent);
                }
            }

			// Was it opened?
			if (!fileSource.OK)
			{
                if (!captureOptionsWindow.fakePointer) Cursor = Cursors.Default;
				string msg = fileSource.ErrorMessage;
				fileSource = null;
				SetStatus(null);
				updateSize(true);
				System.Windows.Forms.MessageBox.Show(msg);
				return;
			}
			// Set main form size and position
			userRelativeSize = 1.0f;
			updateSize(true);
            updatePriority();
			// Update VCR(TM) progress steps
			vcr.ProgressSteps = fileSource.Length;
			this.Text = "dimP - " + Path.GetFileName(strFileName);

			SetStatus("Buffering...");
			// Seek first frame
			fileSource.SeekFrame(0, true);
            if (!captureOptionsWindow.fakePointer) Cursor = Cursors.Default;

			// Zero after open, so a file loaded from its sidecar is not saved again unless new
			// frames are processed.
			framesProcessedSinceLastSave = 0;

			// Screen saver-like behaviour: if this source is part of a
			// queue of videos to bat, reload a precomputed motion profile, if any
			// or start processing a new one from scratch. If the file is fully processed,
			// just load it up for re-use.
			if (fileSource != null && Motion is IVideoMotionExtractor)
			{
				// load this file's motion field and start playing
				IVideoMotionExtractor Extractor = (IVideoMotionExtractor)Motion;
                // Marks each frame 1 if already processed and 0 if not; buffered frames are later
                // marked 2 by fileSource_BufferUpdated.
                for (int i = 0; i < fileSource.Length; i++)
                    vcr.Progressed(i, Extractor.IsProcessed(i) ? 1 : 0);
				fileSource.MotionExtractor = Extractor;
				// With no batch pending, processing is not started here: the file autoplays only
				// if Play automatically is checked and it is fully processed, otherwise it just
				// buffers, and the "finished" buffer event starts any processing still needed.
				if (batchWindow.StillFilesToProcess() == false)
				{
					if (autoPlayToolStripMenuItem.Checked && Extractor.IsFullyProcessed())
						{
							fileSource.Start();
							frameAfterAlpha = 0;
							vcr.SetPlayMode(true);
						}
						else
							fileSource.StartBuffering();
						return;
				}

				// load next file from queue/list and start processing
				if (Motion is IVideoMotionExtractor)
					if (!((IVideoMotionExtractor)Motion).IsFullyProcessed())
					{
						((IVideoMotionExtractor)Motion).SetSegmentToProcess(0, fileSource.Length - 1);
						((IVideoMotionExtractor)Motion).StartProcessing();
					}
					else
						CheckNextFileToProcess();
			}
		}

		private String GetFileName(String fn)
		{
			int idx = fn.LastIndexOf("\\");
			if (idx == -1) return fn;
			return fn.Substring(idx + 1);
		}

		/** Close the source and all associated files. */
		private void CloseFile()
		{
			// Processing is stopped before saving. The save only runs when frames were processed
			// since the last save; the source is cleaned up either way.
			SetStatus("Closing...");
			// Reached with a null source too, in which case only the field resets below run.
			if (Motion is IVideoMotionExtractor)
				((IVideoMotionExtractor)Motion).StopProcessing();
			if (fileSource != null && fileSource.OK)
			{
				// Disable output
				fileSource.Stop();
				// Reset buffer
				fileSource.SeekFrame(0, false);
				vcr.SetPlayMode(false);
				// Save
				if (framesProcessedSinceLastSave > 0)
				{
					// Saved to the sidecar path that _OpenVideoSource checks when the same video
					// is opened again.
					SaveMotion(fileSource.VideoSource + ".motion");
				}
				// Signals the source thread, waits for it to end, then releases its resources.
				fileSource.SignalToStop();
				fileSource.WaitForStop();
				fileSource.Clean();
			}
			// Every piece of per-file state is cleared so Paint falls back to the placeholder
			// image and mouse handlers return early.
			vcr.ProgressSteps = 0;
			fileSource = null;
			frameBefore = frameAfter = null;
			localMotion = null;
			bgBmp = null;
			testBmp = null;
			Motion = null;
			SetStatus(null);
			framesProcessedSinceLastSave = 0;
			Invalidate();
		}

		void SaveMotionDialog()
		{
			// Processing is stopped before the dialog so the saved data does not change during the
			// save; it is not restarted here.
			if (Motion is IVideoMotionExtractor) ((IVideoMotionExtractor)Motion).StopProcessing();

			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "Video motion files|*.motion";

			DialogResult result = dlg.ShowDialog(this); if (result != DialogResult.OK || dlg.FileName.Length == 0) return;
			// Open passed source file.
			SaveMotion(dlg.FileName);
		}

		void SaveMotion(String filename)
		{
			// Only extractors are saved; for other motion kinds this does nothing.
			if (Motion is IVideoMotionExtractor)
				VideoMotionFactory.SaveMotion(Motion, filename);
		}

		void LoadMotionDialog()
		{
			if (Motion is IVideoMotionExtractor) ((IVideoMotionExtractor)Motion).StopProcessing();

			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "Video motion files|*.motion";

			DialogResult result = dlg.ShowDialog(this); if (result != DialogResult.OK || dlg.FileNames.Length == 0) return;
			// Open passed source file.
            VideoFileSource.overrideFilename = null;
			LoadMotion(dlg.FileName);
		}

		void LoadMotion(String filename)
		{
			// Start new source
			Motion = VideoMotionFactory.LoadMotion(filename);
			// The video source comes from the loaded motion object's frames and must be a
			// VideoFileSource for this cast; the same handlers as in _OpenVideoSource are then
			// attached.
			fileSource = (VideoFileSource)Motion.VideoFrames;
			fileSource.NewFrame += new CameraEventHandler(source_NewFrame);
			fileSource.BufferUpdated += new EventHandler<BufferEventArgs>(fileSource_BufferUpdated);
            if (Motion is IVideoMotionExtractor)
            {
                ((IVideoMotionExtractor)Motion).Processed += new ExtractorFrameDelegate(dmPlayer_Processed);
                ((IVideoMotionExtractor)Motion).ProcessingStarted += new ExtractorDelegate(dmPlayer_ProcessingStarted);
                ((IVideoMotionExtractor)Motion).ProcessingStopped += new ExtractorDelegate(dmPlayer_ProcessingStopped);
            }
            if (Motion is IRenderable)
                ((IRenderable)Motion).Refresh += new RenderableDelegate(dmPlayer_Refresh);
            if (Motion is SIFTFlowExtractor)
            {
                siftOptionsWindow.SetExtractor((SIFTFlowExtractor)Motion);
            }
            vcr.VCREvent -= new EventHandler<VCRBoxEventArgs>(vcr_VCREvent);
            vcr.VCREvent += new EventHandler<VCRBoxEventArgs>(vcr_VCREvent);
			this.Text = "dimP - " + Path.GetFileName(fileSource.VideoSource);
		}

		#endregion
		#region FRAME RATE AND RAW INPUT

		/// <summary>
		/// Example with a 320x240 source at scale 1, a hidden status strip and a 26 px menu: the
		/// client becomes 320 wide and 240 + vcr.Height + 4 + 26 high. Recentring from a 359-wide
		/// client moves X by -(320 - 359) / 2 = 19, using integer division, and the result is then
		/// clamped inside the primary screen.
		/// </summary>
		void updateSize(bool recenter)
		{
			// Nothing to fit without a source.
			if (fileSource == null) return;

            // Ideal size
            if (captureOptionsWindow.fixedWindowSize)
            {
                frameSize.Width =  captureOptionsWindow.fixedWindowWidth;
                frameSize.Height =  captureOptionsWindow.fixedWindowHeight;
            }
            else
            {
			    frameSize.Width = fileSource.Width * userRelativeSize;
			    frameSize.Height = fileSource.Height * userRelativeSize;
            }
			// Ideal main window size
			Rectangle ideal = new Rectangle(Location.X , Location.Y , (int)frameSize.Width , (int)frameSize.Height + (int)vcr.Height + 4 + ( statusStrip1.Visible ? statusStrip1.Height : 0 ) + menuStrip1.Height);

			if (recenter)
			{
				ideal.X -= (ideal.Width - ClientSize.Width) / 2;
				ideal.Y -= (ideal.Height - ClientSize.Height) / 2;
			}

			// Fit inside desktop
			Rectangle maxSpot = Screen.PrimaryScreen.Bounds;
			if (ideal.Width > maxSpot.Width) ideal.Width = maxSpot.Width;
			if (ideal.Height > maxSpot.Height) ideal.Height = maxSpot.Height;

			if (ideal.X + ideal.Width > maxSpot.X + maxSpot.Width) ideal.X = maxSpot.X + maxSpot.Width - ideal.Width;
			if (ideal.X < maxSpot.X) ideal.X = maxSpot.X;

			if (ideal.Y + ideal.Height > maxSpot.Y + maxSpot.Height) ideal.Y = maxSpot.Y + maxSpot.Height - ideal.Height;
			if (ideal.Y < maxSpot.Y) ideal.Y = maxSpot.Y;

			Location = new Point(ideal.X , ideal.Y);
			ClientSize = new Size(ideal.Width , ideal.Height);
		}

		private void dmPlayer_ProcessingStopped()
		{
			// Every stop of processing, including the stop-save-start autosave, asks whether the
			// batch can move on; CheckNextFileToProcess ignores files that are not fully
			// processed.
			CheckNextFileToProcess();
		}

		void dmPlayer_ProcessingStarted()
		{
			// The status is replaced by the per-frame text once dmPlayer_Refresh runs.
			SetStatus("Starting processing...");
		}

		void dmPlayer_Processed(int frame)
		{
			// The extractor's Refresh, raised after each processed frame, updates the status and
			// autosaves.
			framesProcessedSinceLastSave++;
		}

		/// <summary>
		/// Status shows the frame being processed as 1-based. Progress is processed/total, e.g. 45
		/// of 180 gives 25%, and the batch entry counts as done when processed equals total.
		/// </summary>
		void dmPlayer_Refresh()
		{
			this.Invalidate();
            if (Motion is BasicMotionExtractor)
            {
                int processed = ((BasicMotionExtractor)Motion).GetFramesProcessed();
                int total = ((BasicMotionExtractor)Motion).GetFrameCount();
                int currentlyProcessing = ((BasicMotionExtractor)Motion).GetFrameBeingProcessed();
                SetStatus(String.Concat("Processing frame ", currentlyProcessing + 1, "/", total));
			    float percentage = ((float)processed / total) * 100.0f;
			    batchWindow.SetProgress(percentage, processed == total);
			    // The extractor is stopped around the save so the saved state is not being
			    // changed, then started again.
			    if (framesProcessedSinceLastSave > 0 && framesProcessedSinceLastSave % autoSaveEachProcessedFrame == 0)
			    {
				    if (Motion is IVideoMotionExtractor)
					    ((IVideoMotionExtractor)Motion).StopProcessing();
				    SaveMotion(fileSource.VideoSource + ".motion");
				    if (Motion is IVideoMotionExtractor)
					    ((IVideoMotionExtractor)Motion).StartProcessing();
			    }
            }
		}

		void EndWait()
		{
			// Posted from the buffering thread once buffering finishes.
			SetStatus(null);
		}

		void fileSource_BufferUpdated(object sender, BufferEventArgs e)
		{
			// "updated" marks one frame as buffered (toolbar state 2).
			if (e.label.Equals("updated"))
			{
                vcr.Progressed(e.Frame, 2);
				// Set realtime rendering parameters according to loaded parameters
				if (e.Frame == 0)
				{
					frameFloatIndex = 0;
					// Trail buffer at a third of frame size, e.g. a 640x480 frame gives 213x160
					// through integer division.
					bgBmp = new Bitmap(e.Bmp.Width / 3, e.Bmp.Height / 3, PixelFormat.Format24bppRgb);
					auxG = Graphics.FromImage(bgBmp);
					vcr.CursorPosition = 0;
				}
				// Frame 1 becomes frameAfter so the first blend has a partner before playback
				// starts.
				if (e.Frame == 1) frameAfter = e.Bmp;
			}
			if (e.label.Equals("finished"))
			{
				// After a 250 ms pause the status is cleared on the window's thread; the post
				// happens only when this runs off that thread.
				Thread.Sleep(250);
				if (InvokeRequired)
					BeginInvoke(new EndWaitDelegate(EndWait));

				// Once buffering ends, processing of the whole file starts if it is unfinished,
				// otherwise the batch is asked to move on.
				if (Motion is IVideoMotionExtractor)
				{
					if (!((IVideoMotionExtractor)Motion).IsFullyProcessed())
					{
						((IVideoMotionExtractor)Motion).SetSegmentToProcess(0, fileSource.Length - 1);
						((IVideoMotionExtractor)Motion).StartProcessing();
					}
					else
						CheckNextFileToProcess();
				}
			}

			Invalidate();
		}
		 
		/// <summary>
		/// "seek" maps the toolbar fraction to a frame, e.g. 0.5 on a 101-frame video gives 50.0;
		/// the seeker bar is not updated (the toolbar already sits there) and stabilization is off.
		/// Pause and stop restart buffering when frames are still missing.
		/// </summary>
		void vcr_VCREvent(object sender, VCRBoxEventArgs e)
		{
			// Note that these are user requests, so different semantics
			// apply than when restarting at end-of-file, for instance.

			switch (e.label)
			{
				case "play":
					// Activate playback.
					if (fileSource != null)
					{
						fileSource.Start();
						frameAfterAlpha = 0;
						vcr.SetPlayMode(true);
					}
					break;
				case "pause":
					// Pause playback.
					if (fileSource != null)
					{
						fileSource.Stop();
						vcr.SetPlayMode(false);
						// Ensure buffer is ok.
						if (fileSource.FramesLeftToBuffer())
							fileSource.StartBuffering();
					}
					break;
				case "stop":
					// Reset playback.
					if (fileSource != null)
					{
						fileSource.Stop();
						frameAfterAlpha = 0;
						fileSource.SeekFrame(0, true);
						vcr.SetPlayMode(false);
						// Ensure buffer is ok.
						if (fileSource.FramesLeftToBuffer())
							fileSource.StartBuffering();
					}
					break;
				case "seek":
					// Seek Frame
					if (fileSource != null)
					{
						if (fileSource.Running)
							fileSource.Stop();
						QuickJumpToFrame((fileSource.Length - 1) * e.value, false, false);
					}
					break;
			}

			Invalidate();
		}

		void source_NewFrame(object sender, CameraEventArgs e)
		{
			// The lock on this guards the frame swap against queryWorker, which takes the same
			// lock while it builds its thumbnail.
			lock (this)
			{
				frameBefore = e.Bitmap;
				frameAfter = null;

				// Pause when movie ends
				if (e.CurrentPos == (e.VideoLength - 1))
					BeginInvoke(new AutoStopDelegate(AutoStop));
			}

			// When not playing, the frame came from a seek, so the blend weight is the fractional
			// part of the cursor position, e.g. 100 frames at cursor 0.5 give 49.5 and alpha 0.5.
			// When playing, the cursor follows the frame, e.g. frame 33 of 100 gives 1/3.
			if (!vcr.GetPlayMode())
			{
				float seekPos = (fileSource.Length - 1) * vcr.CursorPosition;
				frameAfterAlpha = (float)(seekPos - Math.Floor(seekPos));
			}
			else
				vcr.CursorPosition = (1.0f * e.CurrentPos) / (e.VideoLength - 1);

			frameFloatIndex = frameBeforeIndex = e.CurrentPos;
			Invalidate();
		}

		/// <summary>
		/// Delegates used to post work onto the window's thread with BeginInvoke.
		/// </summary>
		private delegate void AutoStopDelegate();
		private delegate void EndWaitDelegate();
		private delegate void OpenDelegate(string filename);
		private delegate void SetStatusDelegate(string status);

		private void AutoStop()
		{
			// Give the buffering thread a moment to catch up before cancelling
			Thread.Sleep(100);
			// Returns to pause state and resumes buffering of any frames still missing.
			fileSource.Stop();
			vcr.SetPlayMode(false);
			if (fileSource.FramesLeftToBuffer())
				fileSource.StartBuffering();
			Invalidate();
		}
		#endregion

		#region MENU OPERATIONS
		private void optionsToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
		}

		private void exitToolStripMenuItem1_Click(object sender, System.EventArgs e)
		{
			// Closing raises FormClosing, which saves and shuts the source down.
			Close();
		}

		private void playToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			if ( fileSource != null )
				fileSource.Start();
		}

        private void stopToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            if ( fileSource != null )
                fileSource.Stop();
        }

		#endregion		
	
		#region MOUSE EVENTS
		
		/// <summary>
		/// Layers are drawn in order: placeholder, greyed trail, frames, toolbar, motion field,
		/// dragged curve, search thumbnail, wheel, then the fake pointer. An exception in the
		/// middle layers is written to stderr and the fake pointer is then skipped for that paint.
		/// </summary>
		private void dmPlayer_Paint(object sender, PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			if ( fileSource == null )
			{
				int x0 = ( Width - bg.Width ) / 2;
				int y0 = ( Height - bg.Height ) / 2 - 10;
				g.DrawImage( bg , x0 , y0 );
			}

			try
			{
				// Compute actual/offseted on-screen rectangles
				frameBeforeR.X = frameBeforeOffset.X + frameSize.X + 1; frameBeforeR.Y = frameBeforeOffset.Y + frameSize.Y + 1; 
				frameBeforeR.Width = frameSize.Width - 2; frameBeforeR.Height = frameSize.Height - 2;

				frameAfterR.X = frameAfterOffset.X + frameSize.X + 1; 
				frameAfterR.Y = frameAfterOffset.Y + frameSize.Y + 1; 
				frameAfterR.Width = frameSize.Width - 2; frameAfterR.Height = frameSize.Height - 2;

				g.InterpolationMode = InterpolationMode.Bilinear;
				
				// Are trails enabled?
				if (bgBmp != null && backgroundTrailToolStripMenuItem.Checked)
				{
					// Invert screen: i.e. make all parts of the screen behind the frame's on-screen rectangle bright.
					Region reg = new Region(frameBeforeR);
					FastBitmap faux = new FastBitmap(bgBmp);
					faux.MakeGreyUnsafeFaster();
					g.SetClip( reg, CombineMode.Exclude );
					Gems.drawImageAlpha( g , faux.Bitmap , frameSize.X , frameSize.Y , frameSize.Width , frameSize.Height , 0.5f );
					g.ResetClip();
					reg.Dispose();
				}

				// Trick to regulate the frame after my alpha
				if (frameTransitionToolStripMenuItem.Checked)
				{
					if ( frameBefore != null && frameAfterAlpha < 1 )
					{
						// Half the display scale minus one, e.g. a 320-pixel frame shown at 640
						// gives 0 and at 960 gives 0.5.
						float fixOffset = ( frameSize.Width / frameBefore.Width )/2 - 1 ;
						g.DrawImage( frameBefore , frameBeforeOffset.X + frameSize.X + fixOffset , frameBeforeOffset.Y + frameSize.Y + fixOffset , frameSize.Width , frameSize.Height );
					}
					if ( frameAfter != null && frameAfterAlpha > 0 )
					{
						float fixOffset = ( frameSize.Width / frameAfter.Width )/2 - 1 ;
						Gems.drawImageAlpha(g , frameAfter , frameAfterOffset.X + frameSize.X + fixOffset , frameAfterOffset.Y + frameSize.Y  + fixOffset , frameSize.Width , frameSize.Height , frameAfterAlpha );
					}
					// Grey out for alignment
					if ( captureOptionsWindow.videoOpacity < 1.0f )
					{
						// Grey overlay alpha is (1 - opacity) * 255, e.g. opacity 0.6 gives 102,
						// over the whole client area.
						Brush b = new SolidBrush(Color.FromArgb( (int)((1.0f - captureOptionsWindow.videoOpacity)*255) , 127 , 127 , 127 ));
						g.FillRectangle( b , 0 , 0 , Width , Height );
						b.Dispose();
					}
				}
				else
				{
					// Without blending, frameBefore is shown below half weight and frameAfter
					// above it, with a missing frame forcing the other.
					if ( frameBefore != null && ( frameAfter == null || frameAfterAlpha < 0.5 ) )
					{
						float fixOffset = ( frameSize.Width / frameBefore.Width )/2 - 1 ;
						g.DrawImage( frameBefore , frameBeforeOffset.X + frameSize.X + fixOffset , frameBeforeOffset.Y + frameSize.Y + fixOffset , frameSize.Width , frameSize.Height );
					}
					else
						if ( frameAfter != null && ( frameBefore == null || frameAfterAlpha > 0.5 ) )
					{
						float fixOffset = ( frameSize.Width / frameAfter.Width )/2 - 1 ;
						g.DrawImage( frameAfter , frameAfterOffset.X + frameSize.X + fixOffset , frameAfterOffset.Y + frameSize.Y + fixOffset , frameSize.Width , frameSize.Height );
					}
				}


				// Control the top VCR bar
				if ( fileSource != null && fileSource.OK )
					vcr.render( g );

				// IF the motion object can render itself, ask it
				if (Motion is IRenderable && siftOptionsWindow.Visible)
                ((IRenderable)Motion).Paint( g , frameFloatIndex , frameBeforeR , mousePos , (Point[])markers.ToArray( typeof ( Point ) ) , (float[])marker_frames.ToArray(typeof ( float ))  );

				// only paint seeker if on mouse down and not in seeker state.
				if ( localMotion != null && mDown && vcr.State != vcrbox.vcrModes.seek )
                    if (strongToolStripMenuItem.Checked)
                        CurveRenderer.Paint(g, smoothCurve, vcrbox.seekerBarProcessedColor, vcrbox.seekerBarBorder, vcrbox.seekerBarHeight, dragON ? 1 : 0, frameFloatIndex, vcrbox.cursorBmp);
                    else
    					if (mildToolStripMenuItem.Checked)
                        CurveRenderer.Paint(g, smoothCurve, vcrbox.seekerBarProcessedColor, vcrbox.seekerBarBorder, vcrbox.seekerBarHeight, (dragON ? 1 : 0) * 0.0f + localMotionAlpha * 0.6f, frameFloatIndex, vcrbox.cursorBmp);

				// Paint test curve if available
				if (testBmp != null)
				{
					// The thumbnail grows with testAlpha up to a seventh of the frame, e.g. 100 px
					// wide for a 700-pixel frame, centred on the query point.
					RectangleF r = RectangleF.Empty;
					r.Width = testAlpha * frameSize.Width/7;
					r.Height = testAlpha * frameSize.Height/7;
					r.X = queryPt.X - r.Width / 2;
					r.Y = queryPt.Y - r.Height / 2;

					shadowBrush.Color = Color.FromArgb((int)(testAlpha * 128), Color.Black);
					g.FillRectangle(shadowBrush, r.X + 1, r.Y + 1, r.Width - 0, r.Height +1);
					Gems.drawImageAlpha(g, testBmp, r.X, r.Y, r.Width, r.Height, testAlpha*0.65f);

					if (testAlpha == 1)
					{
						// At full size the dark-blue bar runs to the found frame and the red line
						// marks the current frame, both as fractions of Length - 1.
						g.FillRectangle(Brushes.DarkBlue, r.X, r.Bottom - 5, r.Width * queryFrame / (fileSource.Length-1), 4);
						g.DrawLine(Pens.Red, r.X + frameFloatIndex * r.Width / (fileSource.Length-1), r.Bottom - 5, r.X + frameFloatIndex * r.Width / (fileSource.Length-1), r.Bottom);
						g.DrawRectangle(Pens.SlateBlue, r.X, r.Bottom - 5, r.Width - 2, 4);
					}
				}
			

				// Rotating wheel when searching
				if (queryThread != null && queryThread.IsAlive && queryPhase > -1)
				{
					// Rotation is applied first and the translation to the mouse-down point is
					// appended, so the 32x32 wheel drawn at (-16,-16) spins about that point.
					g.ResetTransform();
					g.RotateTransform(queryPhase);
					g.TranslateTransform( meArgs.X , meArgs.Y , MatrixOrder.Append );
					g.DrawImage(wheel, wheelR.X , wheelR.Y );
					g.ResetTransform();
				}
			}
			catch (Exception ex)
			{
				Console.Error.Write(ex.Message);
				return;
			}

			if ( captureOptionsWindow.fakePointer && mouseInsideWindow && mousePos != NO_POS )
			{
				// With hover hints, the pointer dims to 0.4 over the video while no significant
				// motion is under it; a held button swaps to the drag image.
				float alpha = 1.0f;
				if ( hoverHintsToolStripMenuItem.Checked && mousePos.Y < vcr.Y - 4 && !significantMotion )
					alpha = 0.4f;
				if ( !mDown )
					Gems.drawImageAlpha( g , pointerMoveBmp , mousePos.X - pointerMoveXOffset , mousePos.Y - pointerMoveYOffset , pointerMoveBmp.Width , pointerMoveBmp.Height , alpha );
				else
					Gems.drawImageAlpha( g , pointerDragBmp , mousePos.X - pointerDragXOffset , mousePos.Y - pointerDragYOffset , pointerDragBmp.Width , pointerDragBmp.Height , alpha );

			}
		}

		/** Close file. */
		private void dmPlayer_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Saves and stops the source, then stops the animation manager.
			CloseFile();
			aniManager.Stop();
		}

		private void dmPlayer_Click(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// True between mouse down and up on an open file; Paint draws the curve only while it is
		/// set.
		/// </summary>
		bool mDown = false;
		private void dmPlayer_MouseDown(object sender , MouseEventArgs e)
		{
			// The press point is kept for the wheel, any running search is cancelled and its
			// thumbnail dropped. The toolbar gets the press first, and a press it takes does not
			// touch the video.
			if ( fileSource == null ) return;
			this.meArgs = e; // save these here as we need this in the paint event.
			mDown = true;
			localMotionAlpha = 0;
			lastCPT = null;
			PointF pt = new PointF(e.X , e.Y);

			// Cancel search
			if (queryThread != null)
			queryThread.Abort();
			queryPhase = -1;
			testBmp = null;
			testAlpha = 0;

			if ( vcr.on_press( pt))
				return;
			// Any press outside the toolbar stops playback; on_end restarts it after the
			// spring-back if the toolbar is still in play mode.
			if (fileSource != null && fileSource.Running )
				fileSource.Stop();
            if (frameBeforeR.Contains(e.X, e.Y))
            {
                // The trail buffer is cleared to the background colour and refilled with the
                // current frame, so trails start from where the drag begins.
                if (auxG != null && frameBefore != null)
                    if (bgBmp != null && backgroundTrailToolStripMenuItem.Checked)
                    {
                        auxG.FillRectangle(bgBrush, 0, 0, bgBmp.Width, bgBmp.Height);
                        auxG.DrawImage(frameBefore, 0, 0, bgBmp.Width, bgBmp.Height);
                    }

                if (e.Button == MouseButtons.Left)
                {
                    // updateGlobalMotion builds the inverse from the trajectory of the origin;
                    // globalMotion is then replaced by the trajectory at the clicked point, which
                    // refreshMotion subtracts.
                    updateGlobalMotion();
                    globalMotion = Motion.GetGlobalMotionTrajectory(frameFloatIndex, pt, Int32.MaxValue, frameSize);
                    refreshMotion(true, pt);
                }
                // A drag starts only when refreshMotion produced a long enough curve.
                if (smoothCurve != null)
                {
                    if (!captureOptionsWindow.fakePointer)
                        Cursor = Cursors.Hand;
                    dragON = true;
                    dragger.beginDrag(e.X, e.Y);
                }
            }
			Invalidate();
		}

		private void refreshMotion(bool local, PointF mousePoint)
		{
			try
			{
				// Trajectory through the current fractional frame at the pointer with no length
				// limit.
				localMotion = Motion.GetMotionTrajectory(frameFloatIndex, mousePoint, Int32.MaxValue, frameSize);

				// With stabilization, the background trajectory is subtracted and the result
				// re-anchored at the pointer.
				if ( stabilizeBackgroundToolStripMenuItem.Checked )
					localMotion = localMotion - globalMotion + mousePoint;

				if ( localMotion != null )
				{
					// Clip length is four frame diagonals centred on the current frame, e.g.
					// 640x480 gives 800 and a 3200-long window.
					if ( clipnFilterCurveToolStripMenuItem.Checked )
					{
						float hypotenuse = (float)Math.Sqrt( frameSize.Width * frameSize.Width + frameSize.Height * frameSize.Height );
						clipCurve(ref localMotion , frameFloatIndex, hypotenuse*4 );
					}
					// If the motion caught is shorter than 10% of the frame, ignore it
					float screenSignificance =  frameSize.Width/10;
					float mlen = localMotion.Length();
					if ( mlen > screenSignificance )
					{
						smoothCurve = Curve.GetSmoothedCurve(localMotion,3);
						testBmp = null;
					}
					else
					if (enableSearchToolStripMenuItem.Checked)
					{
						smoothCurve = null;
						if (queryThread != null) queryThread.Abort();
						queryThread = new Thread(queryWorker);
						queryThread.Priority = ThreadPriority.Normal;
						queryThread.Name = "seekfrom" + frameFloatIndex;
						queryPt = mousePoint;
						queryThread.Start();
					}
					else
						smoothCurve = null;
						
					// The dragger follows the splined curve.
					if ( smoothCurve != null )
					{
						smoothCurve.spline();
						dragger.Curve = smoothCurve;
					}
				}
			}
			catch (Exception) {}
		}
		
		/// <summary>
		/// Samples frames from the current one at step max(1, Length / 80), e.g. every 5th frame of
		/// 400 or every frame of 50. At each sample the query point is moved by the background
		/// displacement there, so the search follows the scene.
		/// </summary>
		private void queryWorker()
		{
			Curve globalTraj = null;
			PointF pt = queryPt;
			Curve estimated = Motion.GetGlobalMotionTrajectory((int)frameFloatIndex , PointF.Empty , Int32.MaxValue , frameSize);
			estimated.spline();
			int step = Math.Max(1, fileSource.Length/80);
			for ( int i = (int)frameFloatIndex ; i < estimated.VerticesCount() ; i+=step )
			{
				Vertex ev = estimated.VertexAt(i);
				pt.X = queryPt.X + ev.X;
				pt.Y = queryPt.Y + ev.Y;

				// Trajectories are limited to 100 frames during the search.
				testMotion = Motion.GetMotionTrajectory(i , pt , 100 , frameSize);

				if ( stabilizeBackgroundToolStripMenuItem.Checked )
				{
					globalTraj = Motion.GetGlobalMotionTrajectory(i , pt , 100 , frameSize);
					testMotion -= globalTraj;
				}

				if ( clipnFilterCurveToolStripMenuItem.Checked )
				{
					float hypotenuse = (float)Math.Sqrt( frameSize.Width * frameSize.Width + frameSize.Height * frameSize.Height );
					clipCurve(ref testMotion , frameFloatIndex, hypotenuse*4 );
				}
				// If the motion caught is shorter than 10% of the frame, ignore it
				float screenSignificance =  frameSize.Width/10;
				float mlen = testMotion.Length();
				if ( mlen > screenSignificance )
				{
					lock (this)
					{
						// The found frame is scaled to frame size for the thumbnail and its curve
						// is moved back by the background displacement and the query point.
						testBmp = new Bitmap( fileSource.GetBufferedBitmap(i), (int)frameSize.Width , (int)frameSize.Height);
						testG = Graphics.FromImage(testBmp);
						pt.X = ev.X;
						pt.Y = ev.Y;
						testMotion = (testMotion + pt) + queryPt;
						testMotion.spline();
						testG.Dispose();
						queryFrame = i;
					}
					break;
				}
				// Each unmatched sample turns the wheel by 7 degrees and repaints.
				queryPhase =(queryPhase+7) % 360;
				Invalidate();
			}


			// A 400 ms "query" channel from 0 to 1 drives testAlpha through on_upd; both callbacks
			// are on_upd, so the final value of 1 also hides the wheel.
			if ( queryFrame > -1 )
			{
				string[] names = new string[] {"query"};
				double[] starts = new double[] {0};
				double[] spans = new double[] {400};
				double[] startValues = new double[] {0};
				double[] endValues = new double[] {1};


				AnimationObject ao = new AnimationObject(
					this , names , starts , spans , startValues , endValues , _updCB ,_updCB
					);
				aniManager.Add(ao);

			}

			Invalidate();
		}
		
		/** Resize a curve to the subcurve centered at the point-at-frame with length. */
		private void clipCurve(ref Curve curve , float frame , float length)
		{
			// A null curve is left as is. Two cursors start at the frame and move half the length
			// back and forward along the arc, e.g. ±1600 for a length of 3200, and the curve
			// becomes the part between them.
			if (curve == null) return;
			Curves.Point left = new Curves.Point(curve);  Curves.Point right = new Curves.Point(curve);
			left.Value = frame;
			left.ArcLength = left.ArcLength - length/2;
			right.Value = frame;
			right.ArcLength = right.ArcLength + length/2;
			curve = curve.subCurve(left , right );
		}
		
		/** Clip a curve to the moving segment around the given frame. */
		private void classifyAndClipCurve(ref Curve curve , float frame)
		{
			if (curve == null) return;
			int N = fileSource.Length;
			bool[] classific = new bool[ N ];
			int i = 0;
			Curves.Point start = new Curves.Point(curve); Curves.Point stop = new Curves.Point(curve);
			for ( ; i <= N - 9 ; i++ )
			{
				start.Value = i; stop.Value = i + 9 - 1;
				float amt = Curves.Point.valueAverageTangent(start , stop).Length;
				classific[ i + 4 ] = amt > 0.5f;
			}

			int idx = (int)frame;
			// reconstruct area under curve
			if ( classific[ idx ] == true )
			{
				int right=idx+1; int left=idx-1;
				for ( ; right < N - 1 && classific[right] ; right++ ) ;
				for ( ; left > 0 && classific[left] ; left-- ) ;
				curve = new Curve( curve , left , right );
			}
			else
			{// find nearest zero
				int leftzero=idx; int rightzero=idx;
				bool found = false;
				while ( leftzero > 0 && found == false )  found = classific[--leftzero];
				int leftend = leftzero + 1;
				while ( leftzero > 0 && classific[--leftzero] ) ;


				rightzero = idx;
				found = false;
				while ( rightzero < N - 1 && found == false ) found = classific[++rightzero];
				int rightend = rightzero - 1;
				while ( rightzero < N - 1 && classific[++rightzero] == true ) ;

				int rightlen = rightzero - rightend;
				int leftlen = leftend - leftzero;
				if ( rightlen < leftlen )
					curve = new Curve( curve , leftzero , leftend );
				else
					curve = new Curve( curve , rightend , rightzero );
			}
		}
		
		/// <summary>
		/// The last point the dragger reported; reset on mouse down.
		/// </summary>
		Curves.Point lastCPT = null;
		private void updateGlobalMotion()
		{
			// Before any frame (index -1) the inverse is cleared, so QuickJumpToFrame skips
			// alignment.
			if ( frameFloatIndex >= 0 )
			{
				// Compute an inverse of the global motion, so that we can stabilize
				// each frame by making the inverse motion of the global trajectory at each time
				globalMotion = Motion.GetGlobalMotionTrajectory(frameFloatIndex , new PointF(0 , 0) , Int32.MaxValue , frameSize);
				invertedGlobalMotion = (globalMotion * -1);
				invertedGlobalMotion = invertedGlobalMotion + frameBeforeOffset;
				invertedGlobalMotionPoint = new Curves.Point(invertedGlobalMotion);
			}
			else
			{
				invertedGlobalMotion = null;
				invertedGlobalMotionPoint = null;
			}
		}

		/// <summary>
		/// Enter and leave pass null mouse arguments, which are read only in the move branch.
		/// </summary>
		void mouseLocationChanged(MouseEventArgs e , bool entered , bool exited)
		{
			if ( entered )
			{
				// With the fake pointer, the system cursor is hidden while inside and shown again
				// on leave.
				if ( captureOptionsWindow.fakePointer )
					Cursor.Hide();
                if (captureOptionsWindow.Visible)
                    Invalidate();
				mouseInsideWindow = true;
			}

			if ( entered == false && exited == false )
			{	
				// Erase last available pointer image
				if ( captureOptionsWindow.fakePointer )
					Invalidate( new Rectangle( mousePos.X - pointerMoveBmp.Width , mousePos.Y - pointerMoveBmp.Height , pointerMoveBmp.Width*2 , pointerMoveBmp.Height * 2 ) );

				if (mousePos == NO_POS)
					mousePos = new Point(e.X, e.Y);
				else
				{
					mousePos.X = e.X;
					mousePos.Y = e.Y;
				}
				
				// The motion field uses the pointer position, so it needs a full repaint.
				if (siftOptionsWindow.Visible)
					Invalidate();

				if ( captureOptionsWindow.fakePointer )
					Invalidate( new Rectangle( mousePos.X - pointerMoveBmp.Width , mousePos.Y - pointerMoveBmp.Height , pointerMoveBmp.Width*2 , pointerMoveBmp.Height * 2 ) );

			}
			
			if ( exited )
			{
				if (Cursor != Cursors.WaitCursor && !captureOptionsWindow.fakePointer )
					Cursor = Cursors.Default;
				if ( captureOptionsWindow.fakePointer )
				{
					Cursor.Show();
					Invalidate( new Rectangle( mousePos.X - pointerMoveBmp.Width , mousePos.Y - pointerMoveBmp.Height , pointerMoveBmp.Width*2 , pointerMoveBmp.Height * 2 ) );
				}
                if (siftOptionsWindow.Visible)
                    Invalidate();

                // The position resets to NO_POS so Paint and the Space key treat the pointer as
                // gone.
                mousePos = NO_POS;
				mouseInsideWindow = false;
			}
		}

		private bool dragON = false;
		private void dmPlayer_MouseMove(object sender, MouseEventArgs e)
		{
            // Update current mouse position
            mouseLocationChanged(e, false, false);

			if ( fileSource == null ) return;

			double now = hrt.millis;
			// While any animation runs, everything else in this handler is skipped; the pointer
			// position above is already updated.
			if (aniManager.Count > 0) return;

			// Over the toolbar, only the toolbar is repainted and no video interaction happens.
			if (vcr.update(e.X, e.Y , mDown ? 1 : 0 ) )
			{
				if (Cursor != Cursors.WaitCursor && !captureOptionsWindow.fakePointer )
					Cursor = Cursors.Hand ;
				Invalidate(new Rectangle( (int)vcr.X , (int)vcr.Y , (int)vcr.Width , (int)vcr.Height ) );
				return;
			}

			// Dragging backgrounds world
			if (dragON)
			{
				// Dragging needs a held button, no Control key and no toolbar seek.
				if (dragON && e.Button != 0 && Control.ModifierKeys != Keys.Control && vcr.State != vcrbox.vcrModes.seek)
				{	// Show alternative cursor while draggin moto
					if ( Cursor != Cursors.WaitCursor )
						Cursor.Current = Cursors.Hand ;

					// Set a point that moves across the curve accordingly.
					dragger.drag(e.X , e.Y);
					Curves.Point drX = dragger.CurrentPoint;
					if ( dragger.Curve != null )
					{
						Curves.Point sCurveVertex = dragger.Curve.GetClosestPoint(e.X , e.Y);
						mpt.X = e.X;
						mpt.Y = e.Y;
						float delta = Gems.Distance(mpt , sCurveVertex.X , sCurveVertex.Y);
						if (disengageToolStripMenuItem.Checked)
						{
							// While "Motion hints" is checked, the fade is sin² of the distance
							// over 60 px. At 30 px it is sin(π/4)² = 0.5, and at 60 px it is 1.
							// If the pointer passes 60 px within 1000 ms of lastNearCurveTime,
							// the drag is dropped and the frame springs back.
							localMotionAlpha = (float)Math.Sin((Math.PI / 2) * delta / 60.0);
							localMotionAlpha *= localMotionAlpha;
							
							// If the motion spot is way far away from the motion curve for a second, forget it
							if ( delta > 60 )
							{
								localMotionAlpha = 1;
								if (now - lastNearCurveTime < 1000 && disengageToolStripMenuItem.Checked)
								{
									Sound.Play("pipDown.wav");
									dragON = false;
									dragger.endDrag(e.X, e.Y);
									springBackFrame();
									return;
								}
							}
							else
								lastNearCurveTime = now;
						}
						else
						{
							// Without the disengage rule, the fade is the squared distance ratio
							// capped at 1, e.g. 30 px gives 0.25 and 60 px or more gives 1.
							localMotionAlpha = Math.Min(1, delta / 60.0f);
							localMotionAlpha *= localMotionAlpha;
							lastNearCurveTime = now;
						}
						if ( lastCPT != null )
						{
							delta = lastCPT.Value - drX.Value;
							double delta2 = Math.Abs(delta);
						}
					}
					// Jumps to the curve's frame with the seeker bar updated and the background
					// aligned.
					if ( drX != null )
						QuickJumpToFrame(drX.Value , true , true);
					lastCPT = drX;
					return;
				}
			}
			// No drag, but hover
			else
			{
				// Fetch on-moveover motion, if any
				if ( !mDown && frameBeforeR.Contains(e.X , e.Y) )
				{
					if (Motion != null)
					{
						queryPt.X = e.X; queryPt.Y = e.Y;
						Curve estimated = null;
						if (frameFloatIndex == -1) frameFloatIndex = 0;
						if ( hoverHintsToolStripMenuItem.Checked )
						{
							significantMotion = false;
							// Hover trajectories are limited to 50 frames; a null result ends the
							// handler.
							testMotion = Motion.GetMotionTrajectory(frameFloatIndex , queryPt , 50 , frameSize);
							if (testMotion == null) return;
						}

						if ( stabilizeBackgroundToolStripMenuItem.Checked )
						{
							estimated = Motion.GetGlobalMotionTrajectory(frameFloatIndex , queryPt , 50 , frameSize);
							testMotion -= estimated;
						}

						if ( clipnFilterCurveToolStripMenuItem.Checked )
						{
							float hypotenuse = (float)Math.Sqrt( frameSize.Width * frameSize.Width + frameSize.Height * frameSize.Height );
							clipCurve(ref testMotion , frameFloatIndex, hypotenuse*4 );
						}
						if ( hoverHintsToolStripMenuItem.Checked )
						{
							// If the motion caught is shorter than 10% of the frame, ignore it
							float screenSignificance =  frameSize.Width/10;
							float mlen = testMotion.Length();
							if ( mlen > screenSignificance )
							{
								if (Cursor != Cursors.WaitCursor && !captureOptionsWindow.fakePointer )
									Cursor = Cursors.Hand;
								significantMotion = true;
							}
							else
							{
								if (Cursor != Cursors.WaitCursor && !captureOptionsWindow.fakePointer )
									Cursor = Cursors.Default;
								testMotion = null;
							}
						}
						else
						{
							if (Cursor != Cursors.WaitCursor && !captureOptionsWindow.fakePointer )
								Cursor = Cursors.Hand;
						}
					}
				}
				else
				{
					if (Cursor != Cursors.WaitCursor && !captureOptionsWindow.fakePointer )
						Cursor = Cursors.Default;
					
				}
			}
			
								
		}
				
		private void dmPlayer_MouseEnter(object sender, System.EventArgs e)
		{
			// Enter and leave pass null event arguments.
			mouseLocationChanged(null , true , false );
		}

		private void dmPlayer_MouseLeave(object sender, System.EventArgs e)
		{
			mouseLocationChanged(null , false , true );
		}

		private void dmPlayer_MouseUp(object sender , MouseEventArgs e)
		{
			if ( fileSource == null ) return;
			mDown = false;
			
			// Mouse up always ends the drag and springs back, even after a press the toolbar took.
			vcr.on_lift(new PointF(e.X , e.Y));
			
			dragger.endDrag(e.X , e.Y);
			dragON = false;
			
			springBackFrame();
		}

		/// <summary>
		/// Three 150 ms channels: x and y bring the frame offset back to zero and z fades the curve
		/// from 1 to 0; on_end then resumes play or re-seeks.
		/// </summary>
		private void springBackFrame()
		{
			string[] names = new string[] { "x" , "y" , "z" };
			double[] starts = new double[] { 0 , 0 , 0 };
			double[] spans = new double[] { 150 , 150 , 150 };
			double[] startValues = new double[] { frameBeforeOffset.X , frameBeforeOffset.Y , 1 };
			double[] endValues = new double[] { 0 , 0 , 0 };
            AnimationObject ao = new AnimationObject(
                this, names, starts, spans, startValues, endValues, _updCB, _endCB
                );
            aniManager.Add(ao);
		}

		/// <summary>
		/// Dispatches on the first channel name: "x" moves both frame offsets together and sets the
		/// curve fade from the third channel, and "query" grows the thumbnail and hides the wheel
		/// at 1.
		/// </summary>
		private void on_upd( AnimationObject ao )
		{
			float value0 = (float)ao.values[0];
			switch (ao.names[0])
			{
				case "x":
					frameAfterOffset.X = frameBeforeOffset.X =(float)ao.values[0];
					frameAfterOffset.Y = frameBeforeOffset.Y =(float)ao.values[1];
					localMotionAlpha = (float)ao.values[2];
					break;
				case "frame":
					lastCPT.Value = value0;
					QuickJumpToFrame(value0 , true , true);
					break;
				case "query":
					if ( value0 == 1 )
						queryPhase = -1;
					testAlpha = value0;
					break;
			}
			Invalidate();
		}
		
		private void on_end( AnimationObject ao )
		{
			// Ignored if the file was closed during the animation.
			if ( fileSource == null ) return;
			float value0 = (float)ao.values[0];
			switch (ao.names[0])
			{
				case "x":
					frameAfterOffset.X = frameBeforeOffset.X =(float)ao.values[0];
					frameAfterOffset.Y = frameBeforeOffset.Y =(float)ao.values[1];
					// After the drag stopped playback, play resumes from the rounded frame, e.g.
					// 12.6 gives 13 (Math.Round rounds 12.5 to 12); otherwise the source seeks
					// there so it matches the shown frame.
					if ( ! fileSource.Running && vcr.GetPlayMode() )
					{
						fileSource.Start((int)Math.Round(this.frameFloatIndex));
						frameAfterAlpha = 0;
					}
					else
					{
						frameAfterAlpha = 0;
						fileSource.SeekFrame((int)Math.Round(this.frameFloatIndex) , true );
					}
					break;
				case "frame":
					lastCPT.Value = value0;
					QuickJumpToFrame(value0 , true , true);
					break;
			}
			Invalidate();
		}

		/// <summary>
		/// Both set in dmPlayer_Load.
		/// </summary>
		AnimationCallback _updCB;
		AnimationCallback _endCB;
		/// <summary>
		/// For index 12.25: weight 0.25, frames 12 and 13 fetched only when the integer part
		/// changes, seeker bar at 12.25 / (Length - 1). Trail drawing scales the offset to the
		/// buffer, e.g. 30 px on a 640-wide frame becomes about 10 px in a 213-wide buffer.
		/// </summary>
		private void QuickJumpToFrame( float index , bool updateSeekerBar , bool stabilize )
		{
			// nothing to do for null source
			if ( fileSource == null ) return;
			// remember current frame
			frameFloatIndex = index;

            // Source playback is framezeroindexed, therefore fractions
            // are alpha'ed into the runtime image display ( above ).
			frameAfterAlpha = index - (int)Math.Floor(index);

			int frame = (int)Math.Floor(index);
			if (frame != frameBeforeIndex)
			{
				frameBeforeIndex = frame;
				frameBefore = fileSource.quicklyGetFrame( frameBeforeIndex );
				frameAfterIndex = frame + 1;
				frameAfter = fileSource.quicklyGetFrame( frameAfterIndex );

				if ( frameBefore != null && bgBmp != null && backgroundTrailToolStripMenuItem.Checked )
					if ( stabilizeBackgroundToolStripMenuItem.Checked )
						auxG.DrawImage(
							frameBefore , 
							( frameBeforeOffset.X * bgBmp.Width) / frameSize.Width , 
							( frameBeforeOffset.Y * bgBmp.Height) / frameSize.Height , 
							bgBmp.Width , bgBmp.Height );
			}
			
			if ( updateSeekerBar )
				vcr.CursorPosition = index / (fileSource.Length-1);
			
			// Aligns by the integer frame only; the fraction is covered by the blend.
			if ( stabilize && invertedGlobalMotionPoint != null )
			{
				invertedGlobalMotionPoint.Value = frameBeforeIndex;
				alignImageToGlobalMotion();
			}

			Invalidate();
		}

		/// <summary>
		/// frameBefore takes the inverse offset at the current frame and frameAfter the one at the
		/// next vertex, so the blended frame sits where its background belongs; on the last frame
		/// the after offset is left as it was.
		/// </summary>
		private void alignImageToGlobalMotion()
		{
			if ( invertedGlobalMotionPoint != null && stabilizeBackgroundToolStripMenuItem.Checked )
			{
				frameBeforeOffset.X = invertedGlobalMotionPoint.X;
				frameBeforeOffset.Y = invertedGlobalMotionPoint.Y;
				if ( frameFloatIndex < ( fileSource.Length - 1 ) )
				{
					Vertex v0 = invertedGlobalMotion.VertexAt((int)frameFloatIndex+1);
					frameAfterOffset.X = v0.X;
					frameAfterOffset.Y = v0.Y;
				}
			}
		}

		/// <summary>
		/// Fits the frame's aspect into the client area minus menu, status strip and toolbar.
		/// Example: 640x400 available and a 320x240 frame: 0.75 &gt; 0.625, so height 400, width
		/// 533.3, X = (640 - 533.3) / 2 = 53.3 and Y = the menu height.
		/// </summary>
		private RectangleF resetRectangle
		{
			get
			{
                RectangleF newFrameSize = frameSize;
				Rectangle newCR = this.ClientRectangle;
				newCR.Height -= (int)( (statusStrip1.Visible ? statusStrip1.Height : 0 ) + vcr.Height + menuStrip1.Height ) ;
				newCR.Y = menuStrip1.Height;
				float originalAR = (float)newCR.Height / newCR.Width;
				float newAR = frameSize.Height / frameSize.Width;
				if (newAR > originalAR)
				{
					newFrameSize.Height = newCR.Height;
					newFrameSize.Width = newCR.Height / newAR;
				}
				else
				{
					newFrameSize.Width = newCR.Width;
					newFrameSize.Height = newFrameSize.Width * newAR ;
				}
                
				newFrameSize.X = (newCR.Width - newFrameSize.Width) / 2;
				newFrameSize.Y = (newCR.Height - newFrameSize.Height) / 2 + menuStrip1.Height ;

                return newFrameSize;
			}
		}

		/// <summary>
		/// The scale is kept so updateSize preserves the user's zoom when the status strip appears;
		/// the toolbar sits directly under the frame with the same width.
		/// </summary>
		private void _resize()
		{
			// Use all main window estate for displaying video (-controls), preserving
            // the frame's aspect ratio
			frameSize = resetRectangle;

			if (fileSource != null)
				userRelativeSize = frameSize.Width / fileSource.Width;

			vcr.Y = frameSize.Bottom  ;
			vcr.X = frameSize.X;
			vcr.Width = frameSize.Width;
		}

		private void dmPlayer_Resize(object sender, System.EventArgs e)
		{
			_resize();
			Invalidate();
		}
		#endregion

		private void stabilizeBackgroundToolStripMenuItem_Click(object sender, EventArgs e)
		{
			stabilizeBackgroundToolStripMenuItem.Checked = !stabilizeBackgroundToolStripMenuItem.Checked;
		}

		private void dmPlayer_DragEnter(object sender, DragEventArgs e)
		{
			// The drop is offered as a copy only when every item is an .avi file.
			string[] filenames = GetFilenames(e);
			if (filenames != null)
				e.Effect = DragDropEffects.Copy;
			else
				e.Effect = DragDropEffects.None;
		}

		private void dmPlayer_DragDrop(object sender, DragEventArgs e)
		{
			string[] filenames = GetFilenames(e);
			if (filenames != null)
			{
				// One 1000-character buffer is reused and overwritten for each dropped name.
				StringBuilder builder = new StringBuilder(1000);
				// Clear playlist unless CTRL is held on drop
				if ((e.KeyState & 8) != 8) batchWindow.ClearFiles();
				for (int filenameIndex = 0; filenameIndex < filenames.Length; ++filenameIndex)
				{
					string currentFileName = filenames[filenameIndex];
					GetLongPathName(currentFileName, builder, builder.Capacity);
					batchWindow.AddFile(builder.ToString());
				}
				// Without CTRL the queue was replaced, so its first entry is opened; with CTRL the
				// files are only appended.
				if ((e.KeyState & 8) != 8) OpenVideoSource(batchWindow.GetNextFileToProcess());
			}
		}

		/// <summary>Extracts the names of the files and folders dropped by the user.
		/// This code assumes that it is only called by a control which has advertised
		/// support for the DragDropEffects.Copy effect. (Copying things is what users
		/// expect from dropping on most controls because dragging from one place to
		/// another within an app is in fact copying).</summary>
		/// <param name="args">DragEventArgs that was passed to dmPlayer_DragEnter or dmPlayer_DragDrop.</param>
		/// <returns>null if the drag contents are not recognized as a file-list.
		/// Otherwise a string array containing the files and folders dropped. Only
		/// returns .avi files.</returns>
		protected string[] GetFilenames(DragEventArgs args)
		{
			string[] filenames = null; // the method retuns this null unless it populates it.

			// Make sure the kind of data that was dragged includes a List of Files or Folders
			// and we're a copy operation (the user can always decide to do a move if they intended to.)
			if ((args.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
			{
				Array a = args.Data.GetData(DataFormats.FileDrop) as Array;
				if (a != null && a.Length >= 1 && a.GetValue(0) is string)
				{
					// we may support this type.
					// we can't just cast the Array to string[] 
					// because we don't control where the drag came from.
					filenames = new string[a.Length];
					for (int i = 0; i < a.Length; i++)
					{
						filenames[i] = ((string[])a)[i];
						string ext = Path.GetExtension(filenames[i]).ToLower();
						// One non-.avi name rejects the whole drop, e.g. a.avi with notes.txt
						// gives null, and so does a folder, whose extension is empty.
						if (ext != ".avi") return null;
					}

				}
			}
			return filenames;
		}

		/// <summary>
		/// The motion object for which the batch has already advanced.
		/// </summary>
		private IVideoMotion batchAdvancedFrom;

		/// <summary>
		/// Checks whether the loaded file is fully processed whether it has not started or
		/// is in the middle of a processing. If it has already been worked on, it moves on
		/// to the next file, starting processing on it.
		/// </summary>
		private void CheckNextFileToProcess()
		{
			// The batch advances only when the current file is fully processed, and once for it,
			// though both the processing and the buffering thread ask when it is done.
			IVideoMotion motion = Motion;
			// Exchange stores the current motion and returns the previous value. When both threads
			// ask for the same finished file, the first gets an older value and advances the
			// queue, and the second gets this motion back and does nothing.
			if (motion != null
				&&
				motion is IVideoMotionExtractor
				&&
				((IVideoMotionExtractor)motion).IsFullyProcessed()
				&&
				Interlocked.Exchange(ref batchAdvancedFrom, motion) != motion)
			{
				batchWindow.SetProgress(100, true);
				string nextFile = batchWindow.GetNextFileToProcess();
				if (nextFile != null) OpenVideoSource(nextFile);
			}
		}

		private void loadMotionToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			LoadMotionDialog();
		}

		private void saveMotionToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			SaveMotionDialog();
		}

		private void viewMotionFieldToolStripMenuItem_Click(object sender, EventArgs e)
		{
			viewMotionFieldToolStripMenuItem.Checked = !viewMotionFieldToolStripMenuItem.Checked;
			Invalidate();
		}
        
        /// <summary>
        /// Each toggle only flips Checked; the flag is read where it is used, e.g. on the next
        /// mouse down, drag or hover.
        /// </summary>
        private void clipnFilterCurveToolStripMenuItem_Click(object sender, EventArgs e)
		{
			clipnFilterCurveToolStripMenuItem.Checked = !clipnFilterCurveToolStripMenuItem.Checked;
        }

        private void enableSearchToolStripMenuItem_Click(object sender, EventArgs e)
        {
            enableSearchToolStripMenuItem.Checked = !enableSearchToolStripMenuItem.Checked;
        }

        private void disengageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            disengageToolStripMenuItem.Checked = !disengageToolStripMenuItem.Checked;
        }

        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            frameBefore = null;
            CloseFile();
        }

        private void backgroundTrailToolStripMenuItem_Click(object sender, EventArgs e)
        {
            backgroundTrailToolStripMenuItem.Checked = !backgroundTrailToolStripMenuItem.Checked;
        }

        private void autoPlayToolStripMenuItem_Click(object sender, EventArgs e)
        {
            autoPlayToolStripMenuItem.Checked = !autoPlayToolStripMenuItem.Checked;
        }

        private void highProcessingPriorityToolStripMenuItem_Click(object sender, EventArgs e)
        {
            highProcessingPriorityToolStripMenuItem.Checked = !highProcessingPriorityToolStripMenuItem.Checked;
            updatePriority();
        }

        /// <summary>
        /// Boosted processing runs at Normal priority, otherwise Lowest; only a
        /// BasicMotionExtractor is affected, and _OpenVideoSource applies it on each open.
        /// </summary>
        private void updatePriority()
        {

            if (Motion != null && Motion is BasicMotionExtractor)
            {
                ((BasicMotionExtractor)Motion).Priority = highProcessingPriorityToolStripMenuItem.Checked ? ThreadPriority.Normal : ThreadPriority.Lowest;
            }
        }
        private void hoverHintsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            hoverHintsToolStripMenuItem.Checked = !hoverHintsToolStripMenuItem.Checked;
        }

        private void dmPlayer_KeyDown(object sender, KeyEventArgs e)
        {
            // S and C toggle the option windows even with no file open; all other keys need a
            // source.
            if (e.KeyCode.Equals(Keys.S))
                if (!captureOptionsWindow.Visible)
                    captureOptionsWindow.Show();
                else
                    captureOptionsWindow.Hide();
            if (e.KeyCode.Equals(Keys.C))
                if (!siftOptionsWindow.Visible)
                    siftOptionsWindow.Show();
                else
                    siftOptionsWindow.Hide();
            if (fileSource == null)
                return;
            // Arrow keys step one frame from the integer part of the position, kept within
            // 0..Length-1.
            if (e.KeyCode.Equals(Keys.Right))
            {
                int nf = (int)frameFloatIndex + 1;
                if (nf < fileSource.Length)
                    fileSource.SeekFrame(nf, true);
            }
            else if (e.KeyCode.Equals(Keys.Left))
            {
                int nf = (int)frameFloatIndex - 1;
                if (nf >= 0)
                    fileSource.SeekFrame(nf, true);
            }
            // A marker is added only with a renderable motion, the SIFT window visible and the
            // pointer inside the window.
            if (e.KeyCode.Equals(Keys.Space))
                if ((Motion is IRenderable) && siftOptionsWindow.Visible)
                    if (mousePos != NO_POS)
                    {
                        markers.Add(new Point(mousePos.X, mousePos.Y));
                        marker_frames.Add(frameFloatIndex);
                        Invalidate();
                    }
            if (e.KeyCode.Equals(Keys.Escape))
            {
                // Both lists clear together so they stay parallel.
                markers.Clear();
                marker_frames.Clear();
                Invalidate();
            }
        }

        /// <summary>
        /// The three hint modes act as a radio group: each handler checks one and clears the other
        /// two.
        /// </summary>
        private void noneToolStripMenuItem_Click(object sender, EventArgs e)
        {
            noneToolStripMenuItem.Checked = true;
            mildToolStripMenuItem.Checked = false;
            strongToolStripMenuItem.Checked = false;
        }

        private void mildToolStripMenuItem_Click(object sender, EventArgs e)
        {
            noneToolStripMenuItem.Checked = false;
            mildToolStripMenuItem.Checked = true;
            strongToolStripMenuItem.Checked = false;
        }

        private void strongToolStripMenuItem_Click(object sender, EventArgs e)
        {
            noneToolStripMenuItem.Checked = false;
            mildToolStripMenuItem.Checked = false;
            strongToolStripMenuItem.Checked = true;
        }

        private void frameTransitionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            frameTransitionToolStripMenuItem.Checked = !frameTransitionToolStripMenuItem.Checked;
        }

        private void toolStripMenuItem2_Click(object sender, EventArgs e)
        {

        }

        private void sIFTToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!siftOptionsWindow.Visible)
                siftOptionsWindow.Show();
            else
                siftOptionsWindow.Hide();
            Invalidate();
        }

        private void screenCaptureToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!captureOptionsWindow.Visible)
                captureOptionsWindow.Show();
            else
                captureOptionsWindow.Hide();
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the designer components, then the form itself.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer layout and event wiring: load and save motion, boost processing and feature
        /// motions start hidden, and feature motions, Adaptive hints, blend, clip, stabilize and
        /// trails start checked.
        /// </summary>
        private void InitializeComponent()
        {
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.loadMotionToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.saveMotionToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.highProcessingPriorityToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewMotionFieldToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.autoPlayToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.hoverHintsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.disengageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.noneToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mildToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.strongToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.frameTransitionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clipnFilterCurveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.enableSearchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stabilizeBackgroundToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.backgroundTrailToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.sIFTToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.screenCaptureToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.menuStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.toolsToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Padding = new System.Windows.Forms.Padding(8, 2, 0, 2);
            this.menuStrip1.Size = new System.Drawing.Size(359, 26);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.closeToolStripMenuItem,
            this.toolStripSeparator2,
            this.exitToolStripMenuItem1});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(40, 22);
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Size = new System.Drawing.Size(126, 22);
            this.openToolStripMenuItem.Text = "&Open...";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.Size = new System.Drawing.Size(126, 22);
            this.closeToolStripMenuItem.Text = "&Close";
            this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(123, 6);
            // 
            // exitToolStripMenuItem1
            // 
            this.exitToolStripMenuItem1.Name = "exitToolStripMenuItem1";
            this.exitToolStripMenuItem1.Size = new System.Drawing.Size(126, 22);
            this.exitToolStripMenuItem1.Text = "&Quit";
            this.exitToolStripMenuItem1.Click += new System.EventHandler(this.exitToolStripMenuItem1_Click);
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.loadMotionToolStripMenuItem1,
            this.saveMotionToolStripMenuItem1,
            this.toolStripSeparator3,
            this.highProcessingPriorityToolStripMenuItem,
            this.viewMotionFieldToolStripMenuItem,
            this.autoPlayToolStripMenuItem,
            this.toolStripSeparator1,
            this.hoverHintsToolStripMenuItem,
            this.disengageToolStripMenuItem,
            this.frameTransitionToolStripMenuItem,
            this.clipnFilterCurveToolStripMenuItem,
            this.enableSearchToolStripMenuItem,
            this.stabilizeBackgroundToolStripMenuItem,
            this.backgroundTrailToolStripMenuItem,
            this.toolStripSeparator4,
            this.sIFTToolStripMenuItem,
            this.screenCaptureToolStripMenuItem});
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            this.toolsToolStripMenuItem.Size = new System.Drawing.Size(69, 22);
            this.toolsToolStripMenuItem.Text = "&Options";
            // 
            // loadMotionToolStripMenuItem1
            // 
            this.loadMotionToolStripMenuItem1.Name = "loadMotionToolStripMenuItem1";
            this.loadMotionToolStripMenuItem1.Size = new System.Drawing.Size(218, 22);
            this.loadMotionToolStripMenuItem1.Text = "Load Motion...";
            this.loadMotionToolStripMenuItem1.Visible = false;
            // 
            // saveMotionToolStripMenuItem1
            // 
            this.saveMotionToolStripMenuItem1.Name = "saveMotionToolStripMenuItem1";
            this.saveMotionToolStripMenuItem1.Size = new System.Drawing.Size(218, 22);
            this.saveMotionToolStripMenuItem1.Text = "Save Motion...";
            this.saveMotionToolStripMenuItem1.Visible = false;
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(215, 6);
            this.toolStripSeparator3.Visible = false;
            // 
            // highProcessingPriorityToolStripMenuItem
            // 
            this.highProcessingPriorityToolStripMenuItem.Name = "highProcessingPriorityToolStripMenuItem";
            this.highProcessingPriorityToolStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.highProcessingPriorityToolStripMenuItem.Text = "Boost processing";
            this.highProcessingPriorityToolStripMenuItem.Visible = false;
            this.highProcessingPriorityToolStripMenuItem.Click += new System.EventHandler(this.highProcessingPriorityToolStripMenuItem_Click);
            // 
            // viewMotionFieldToolStripMenuItem
            // 
            this.viewMotionFieldToolStripMenuItem.Checked = true;
            this.viewMotionFieldToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.viewMotionFieldToolStripMenuItem.Name = "viewMotionFieldToolStripMenuItem";
            this.viewMotionFieldToolStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.viewMotionFieldToolStripMenuItem.Text = "Show feature motions";
            this.viewMotionFieldToolStripMenuItem.Visible = false;
            this.viewMotionFieldToolStripMenuItem.Click += new System.EventHandler(this.viewMotionFieldToolStripMenuItem_Click);
            // 
            // autoPlayToolStripMenuItem
            // 
            this.autoPlayToolStripMenuItem.Name = "autoPlayToolStripMenuItem";
            this.autoPlayToolStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.autoPlayToolStripMenuItem.Text = "Play automatically";
            this.autoPlayToolStripMenuItem.Click += new System.EventHandler(this.autoPlayToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(215, 6);
            // 
            // hoverHintsToolStripMenuItem
            // 
            this.hoverHintsToolStripMenuItem.Name = "hoverHintsToolStripMenuItem";
            this.hoverHintsToolStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.hoverHintsToolStripMenuItem.Text = "Hover hints";
            this.hoverHintsToolStripMenuItem.Click += new System.EventHandler(this.hoverHintsToolStripMenuItem_Click);
            // 
            // disengageToolStripMenuItem
            // 
            this.disengageToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.noneToolStripMenuItem,
            this.mildToolStripMenuItem,
            this.strongToolStripMenuItem});
            this.disengageToolStripMenuItem.Name = "disengageToolStripMenuItem";
            this.disengageToolStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.disengageToolStripMenuItem.Text = "Motion hints";
            // 
            // noneToolStripMenuItem
            // 
            this.noneToolStripMenuItem.Name = "noneToolStripMenuItem";
            this.noneToolStripMenuItem.Size = new System.Drawing.Size(132, 22);
            this.noneToolStripMenuItem.Text = "Off";
            this.noneToolStripMenuItem.Click += new System.EventHandler(this.noneToolStripMenuItem_Click);
            // 
            // mildToolStripMenuItem
            // 
            this.mildToolStripMenuItem.Checked = true;
            this.mildToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.mildToolStripMenuItem.Name = "mildToolStripMenuItem";
            this.mildToolStripMenuItem.Size = new System.Drawing.Size(132, 22);
            this.mildToolStripMenuItem.Text = "Adaptive";
            this.mildToolStripMenuItem.Click += new System.EventHandler(this.mildToolStripMenuItem_Click);
            // 
            // strongToolStripMenuItem
            // 
            this.strongToolStripMenuItem.Name = "strongToolStripMenuItem";
            this.strongToolStripMenuItem.Size = new System.Drawing.Size(132, 22);
            this.strongToolStripMenuItem.Text = "On";
            this.strongToolStripMenuItem.Click += new System.EventHandler(this.strongToolStripMenuItem_Click);
            // 
            // frameTransitionToolStripMenuItem
            // 
            this.frameTransitionToolStripMenuItem.Checked = true;
            this.frameTransitionToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.frameTransitionToolStripMenuItem.Name = "frameTransitionToolStripMenuItem";
            this.frameTransitionToolStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.frameTransitionToolStripMenuItem.Text = "Blend frames";
            this.frameTransitionToolStripMenuItem.Click += new System.EventHandler(this.frameTransitionToolStripMenuItem_Click);
            // 
            // clipnFilterCurveToolStripMenuItem
            // 
            this.clipnFilterCurveToolStripMenuItem.Checked = true;
            this.clipnFilterCurveToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.clipnFilterCurveToolStripMenuItem.Name = "clipnFilterCurveToolStripMenuItem";
            this.clipnFilterCurveToolStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.clipnFilterCurveToolStripMenuItem.Text = "Clip long curves";
            this.clipnFilterCurveToolStripMenuItem.Click += new System.EventHandler(this.clipnFilterCurveToolStripMenuItem_Click);
            // 
            // enableSearchToolStripMenuItem
            // 
            this.enableSearchToolStripMenuItem.Name = "enableSearchToolStripMenuItem";
            this.enableSearchToolStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.enableSearchToolStripMenuItem.Text = "Enable search";
            this.enableSearchToolStripMenuItem.Click += new System.EventHandler(this.enableSearchToolStripMenuItem_Click);
            // 
            // stabilizeBackgroundToolStripMenuItem
            // 
            this.stabilizeBackgroundToolStripMenuItem.Checked = true;
            this.stabilizeBackgroundToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.stabilizeBackgroundToolStripMenuItem.Name = "stabilizeBackgroundToolStripMenuItem";
            this.stabilizeBackgroundToolStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.stabilizeBackgroundToolStripMenuItem.Text = "Stabilize background";
            this.stabilizeBackgroundToolStripMenuItem.Click += new System.EventHandler(this.stabilizeBackgroundToolStripMenuItem_Click);
            // 
            // backgroundTrailToolStripMenuItem
            // 
            this.backgroundTrailToolStripMenuItem.Checked = true;
            this.backgroundTrailToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.backgroundTrailToolStripMenuItem.Name = "backgroundTrailToolStripMenuItem";
            this.backgroundTrailToolStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.backgroundTrailToolStripMenuItem.Text = "Background trails";
            this.backgroundTrailToolStripMenuItem.Click += new System.EventHandler(this.backgroundTrailToolStripMenuItem_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(215, 6);
            // 
            // sIFTToolStripMenuItem
            // 
            this.sIFTToolStripMenuItem.Name = "sIFTToolStripMenuItem";
            this.sIFTToolStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.sIFTToolStripMenuItem.Text = "SIFT Config...";
            this.sIFTToolStripMenuItem.Click += new System.EventHandler(this.sIFTToolStripMenuItem_Click);
            // 
            // screenCaptureToolStripMenuItem
            // 
            this.screenCaptureToolStripMenuItem.Name = "screenCaptureToolStripMenuItem";
            this.screenCaptureToolStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.screenCaptureToolStripMenuItem.Text = "Screen Capture...";
            this.screenCaptureToolStripMenuItem.Click += new System.EventHandler(this.screenCaptureToolStripMenuItem_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 209);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Padding = new System.Windows.Forms.Padding(1, 0, 19, 0);
            this.statusStrip1.Size = new System.Drawing.Size(359, 22);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            this.statusStrip1.Visible = false;
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(0, 17);
            // 
            // dmPlayer
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLight;
            this.ClientSize = new System.Drawing.Size(359, 231);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.ForeColor = System.Drawing.Color.Silver;
            this.MainMenuStrip = this.menuStrip1;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "dmPlayer";
            this.Text = "dimP";
            this.Load += new System.EventHandler(this.dmPlayer_Load);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.dmPlayer_MouseUp);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.dmPlayer_Paint);
            this.MouseEnter += new System.EventHandler(this.dmPlayer_MouseEnter);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.dmPlayer_DragDrop);
            this.Click += new System.EventHandler(this.dmPlayer_Click);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dmPlayer_MouseDown);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.dmPlayer_DragEnter);
            this.MouseLeave += new System.EventHandler(this.dmPlayer_MouseLeave);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.dmPlayer_FormClosing);
            this.Resize += new System.EventHandler(this.dmPlayer_Resize);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.dmPlayer_MouseMove);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dmPlayer_KeyDown);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
