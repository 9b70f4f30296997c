/*
 * Implements a media transport bar drawn with GDI+: play and stop buttons, a rounded seek track
 * with a draggable cursor, and a per-step progress strip behind it. The host feeds pointer input
 * through on_press, update and on_lift and paints through render. Button clicks and track drags
 * come back through VCREvent with the labels "play", "pause", "stop" or "seek". The position and
 * size setters share one layout: each rebuilds the background pad, the button positions, the track
 * rectangle, its wider hit area and the track outline from bounds.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Utils;

namespace dmPlayer
{
    /// <summary>
    /// Event payload: label names the action, and value carries the cursor fraction from 0 to 1
    /// only for "seek".
    /// </summary>
    public class VCRBoxEventArgs : EventArgs
    {
        public float value;
        public string label = "";
        public int ID = -1;
        public VCRBoxEventArgs(String txt)
        {
            this.label = txt;
        }
    }

	class vcrbox
	{
		public event EventHandler<VCRBoxEventArgs> VCREvent;

		public static Color seekerBarUnprocessedColor = SystemColors.ControlLight;
		public static Color seekerBarUnbufferedColor = Color.FromArgb(180, 200, 180);
		public static Color seekerBarProcessedColor = Color.FromArgb(140, 200, 140);
		public static Color seekerBarBorder = Color.FromArgb(100, 170, 140);
		public static Color seekerBarBg = SystemColors.ControlLight;

		RectangleF bounds = new RectangleF(0, 0, 100, 32);
        SimpleButton playBtn = new SimpleButton();
        SimpleButton stopBtn = new SimpleButton();
		GraphicsPath pad;
		GraphicsPath trackbar;
		RectangleF trackbRc = RectangleF.Empty;
        RectangleF extendedTrackbRc = RectangleF.Empty;
        Rectangle cursorRc = Rectangle.Empty;
		public static int seekerBarHeight = 10;
        /// <summary>
        /// Loaded from paths relative to the working directory during type initialization, so a
        /// missing file makes the first use of vcrbox throw; the button images are scaled to 24x24,
        /// the cursor images are kept at native size.
        /// </summary>
        public static Bitmap playBmp = (Bitmap)Image.FromFile("play.png", true).GetThumbnailImage(24, 24, null, IntPtr.Zero);
        public static Bitmap stopBmp = (Bitmap)Image.FromFile("stop.png", true).GetThumbnailImage(24, 24, null, IntPtr.Zero);
        public static Bitmap pauseBmp = (Bitmap)Image.FromFile("pause.png", true).GetThumbnailImage(24, 24, null, IntPtr.Zero);
        public static Bitmap cursorSmallBmp = (Bitmap)Image.FromFile("cursor.png", true);
        public static Bitmap cursorBigBmp = (Bitmap)Image.FromFile("cursor-big.png", true);
		/// <summary>
		/// The cursor width enters the track layout, so after swapping this bitmap the geometry
		/// setters must run again to refit the track.
		/// </summary>
		public static Bitmap cursorBmp = cursorSmallBmp;
        public static bool bigCursor = false;

        Pen tbPen = new Pen(seekerBarBorder, -1f);
        Brush bgBrush = new SolidBrush(seekerBarBg);

        bool playMode = false;
        Brush progressBr0 = new SolidBrush(seekerBarUnprocessedColor);
        Brush progressBr1 = new SolidBrush(seekerBarUnbufferedColor);
        Brush progressBr2 = new SolidBrush(seekerBarProcessedColor);

		/// <summary>
		/// The track rectangle and its outline path stay empty or null here; only the Width,
		/// Height, X and Y setters build them, so one of those must run before render or
		/// hit-testing on the track.
		/// </summary>
		public vcrbox()
		{
			playBtn.Bmp = playBmp;
			stopBtn.Bmp = stopBmp;

			// Leaves a 2-pixel margin above and below the play button.
			bounds.Height = playBtn.Height + 4;
			playBtn.X = bounds.X + 2;
			stopBtn.X = bounds.X + playBtn.Width + 2;
			playBtn.Y = bounds.Y + (bounds.Height - playBtn.Height) / 2;
			stopBtn.Y = playBtn.Y;
			pad = Gems.RoundedRectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height, 10);

            playBtn.ItemSelected += new EventHandler<SimpleButtonEventArgs>(playBtn_ItemSelected);
			stopBtn.ItemSelected += new EventHandler<SimpleButtonEventArgs>(stopBtn_ItemSelected);

            cursorRc.Width = 1;
            cursorRc.Height = seekerBarHeight;
		}

		void stopBtn_ItemSelected(object sender, SimpleButtonEventArgs e)
		{
			EventHandler<VCRBoxEventArgs> h = VCREvent;
			if (h != null)
			{
                VCRBoxEventArgs ev = new VCRBoxEventArgs("stop");
				h(this, ev);
			}
		}

		/// <summary>
		/// Sends "pause" while playMode is set, otherwise "play"; the box does not toggle playMode
		/// itself, the host does that through SetPlayMode.
		/// </summary>
		void playBtn_ItemSelected(object sender, SimpleButtonEventArgs e)
		{
			EventHandler<VCRBoxEventArgs> h = VCREvent;
			if (h != null)
			{
                VCRBoxEventArgs ev = new VCRBoxEventArgs(playMode?"pause":"play");
				h(this, ev);
			}
		}

		public float Width
		{
			set
			{
				bounds.Width = value;
				pad = Gems.RoundedRectangle(bounds.X, bounds.Y, value, bounds.Height, 10);
				playBtn.X = bounds.X;
				playBtn.Y = bounds.Y + 2;
				stopBtn.X = bounds.X + playBtn.Width + 2;
				stopBtn.Y = bounds.Y + 2;
				// The track starts after both buttons plus a 4-pixel gap plus half a cursor, and
				// ends half a cursor before the right edge, so the cursor image never overhangs
				// the pad; e.g. with 24-wide buttons, a 10-wide cursor, X 0 and Width 300 the
				// track spans 57 to 295.
				trackbRc = new RectangleF(playBtn.X + playBtn.Width + stopBtn.Width + 4 + cursorBmp.Width / 2, bounds.Y + (bounds.Height - seekerBarHeight) / 2, bounds.Width - (playBtn.Width + stopBtn.Width + 4 + cursorBmp.Width), seekerBarHeight);
                // Hit area grows by half a cursor on each side and 3 pixels above and below, so
                // presses on the overhanging cursor still start a seek.
                extendedTrackbRc = new RectangleF(trackbRc.X - cursorBmp.Width / 2, trackbRc.Y - 3, trackbRc.Width + cursorBmp.Width, trackbRc.Height + 6);
				trackbar = Gems.RoundedRectangle(trackbRc.X, trackbRc.Y, trackbRc.Width, trackbRc.Height, seekerBarHeight);
                // cursorRc.Width holds the filled track length rather than the cursor image size;
                // render draws the cursor from cursorPos instead.
                cursorRc.Width = (int)(trackbRc.Width * CursorPosition);
                cursorRc.X = (int)trackbRc.X;
			}
			get
			{
				return bounds.Width;
			}
		}
        public float Height
        {
            set
            {
                bounds.Height = value;
                pad = Gems.RoundedRectangle(bounds.X, bounds.Y, bounds.Width, value, 10);
                playBtn.Y = bounds.Y + (bounds.Height - playBtn.Height) / 2;
                stopBtn.Y = playBtn.Y;
                trackbRc = new RectangleF(playBtn.X + playBtn.Width + stopBtn.Width + 4 + cursorBmp.Width / 2, bounds.Y + (bounds.Height - seekerBarHeight) / 2, bounds.Width - (playBtn.Width + stopBtn.Width + 4 + cursorBmp.Width), seekerBarHeight);
                extendedTrackbRc = new RectangleF(trackbRc.X - cursorBmp.Width / 2, trackbRc.Y - 3, trackbRc.Width + cursorBmp.Width, trackbRc.Height + 6);
                trackbar = Gems.RoundedRectangle(trackbRc.X, trackbRc.Y, trackbRc.Width, trackbRc.Height, seekerBarHeight);
            }
            get
            {
                return bounds.Height;
            }
        }
        public float X
        {
            set
            {
                bounds.X = value;
                pad = Gems.RoundedRectangle(value, bounds.Y, bounds.Width, bounds.Height, 10);
                playBtn.X = bounds.X + 2;
                stopBtn.X = bounds.X + playBtn.Width + 2;
                trackbRc = new RectangleF(playBtn.X + playBtn.Width + stopBtn.Width + 4 + cursorBmp.Width / 2, bounds.Y + (bounds.Height - seekerBarHeight) / 2, bounds.Width - (playBtn.Width + stopBtn.Width + 4 + cursorBmp.Width), seekerBarHeight);
                extendedTrackbRc = new RectangleF(trackbRc.X - cursorBmp.Width / 2, trackbRc.Y - 3, trackbRc.Width + cursorBmp.Width, trackbRc.Height + 6);
                trackbar = Gems.RoundedRectangle(trackbRc.X, trackbRc.Y, trackbRc.Width, trackbRc.Height, seekerBarHeight);
                cursorRc.X = (int)trackbRc.X;
            }
            get
            {
                return bounds.X;
            }
        }
        public float Y
        {
            set
            {
                bounds.Y = value;
                pad = Gems.RoundedRectangle(bounds.X, value, bounds.Width, bounds.Height, 10);
                playBtn.Y = bounds.Y + 2;
                stopBtn.Y = bounds.Y + 2;
                trackbRc = new RectangleF(playBtn.X + playBtn.Width + stopBtn.Width + 4 + cursorBmp.Width / 2, bounds.Y + (bounds.Height - seekerBarHeight) / 2, bounds.Width - (playBtn.Width + stopBtn.Width + 4 + cursorBmp.Width), seekerBarHeight);
                extendedTrackbRc = new RectangleF(trackbRc.X - cursorBmp.Width / 2, trackbRc.Y - 3, trackbRc.Width + cursorBmp.Width, trackbRc.Height + 6);
                trackbar = Gems.RoundedRectangle(trackbRc.X, trackbRc.Y, trackbRc.Width, trackbRc.Height, seekerBarHeight);
                // cursorRc.Y sets the vertical position of the progress strip in render, and only
                // this setter updates it.
                cursorRc.Y = (int)trackbRc.Y;
            }
            get
            {
                return bounds.Y;
            }
        }

        /// <summary>
        /// One state per step: render paints 2 as processed, 1 as unbuffered and any other value as
        /// unprocessed.
        /// </summary>
        int progressSteps;
        int[] progress = null;
        /// <summary>
        /// Setting the count allocates a fresh zeroed array, discarding all recorded states; a
        /// negative count makes the allocation throw.
        /// </summary>
        public int ProgressSteps
        {
            set
            {
                progressSteps = value;
                progress = null;
                progress = new int[progressSteps];
            }
            get
            {
                return progressSteps;
            }
        }
        /// <summary>
        /// States only rise: Progressed(f, 1) leaves a step already at 2 unchanged, and indexes
        /// outside the array are ignored.
        /// </summary>
        public void Progressed(int f, int state)
        {
            if ((progress != null) && (f >= 0) && (f < progress.Length) && (progress[f] < state))
                progress[f] = state;
        }

        float cursorPos = 0;
		/// <summary>
		/// Values outside 0 to 1, and NaN, fail the range test and are silently dropped, keeping
		/// the previous position.
		/// </summary>
		public float CursorPosition
		{
            set
            {
                if ((value >= 0) && (value <= 1))
                {
                    cursorPos = value;
                    cursorRc.Width = (int)(trackbRc.Width*value);
                }
            }
            get
            {
                return cursorPos;
            }
		}


		public enum vcrModes {
            none = 0,
            seek = 1
		}
		public vcrModes State;
        public void SetPlayMode(bool value)
        {
            if (value)
            {
                playMode = true;
                playBtn.Bmp = pauseBmp;
            }
            else
            {
                playMode = false;
                playBtn.Bmp = playBmp;
            }
        }
        public bool GetPlayMode()
        {
            return playMode;
        }

        /// <summary>
        /// Returns true when something under the pointer may need a repaint: a button reports a
        /// change, the pointer is over the track hit area, or a drag is in progress; pr above zero
        /// counts as pressed.
        /// </summary>
        public bool update(float x, float y, float pr)
        {
            bool res = false;

            res |= playBtn.update(x, y, pr > 0);
            res |= stopBtn.update(x, y, pr > 0);
            res |= extendedTrackbRc.Contains(x, y);

            if ((State == vcrModes.seek) && (pr > 0))
            {
                res = true;
                // Maps x to a fraction of the track and clamps it; e.g. with the track at 57 and
                // 238 wide, x 176 gives 0.5 and x 400 gives 1.
                float pos = (x - trackbRc.X) / trackbRc.Width;
                if (pos < 0)
                    pos = 0;
                if (pos > 1)
                    pos = 1;
                CursorPosition = pos;

                // Raised on every update while dragging, even when the position has not changed.
                EventHandler<VCRBoxEventArgs> h = VCREvent;
                if (h != null)
                {
                    VCRBoxEventArgs ev = new VCRBoxEventArgs("seek");
                    ev.value = pos;
                    h(this, ev);
                }
            }

            return res;
        }

        /// <summary>
        /// Ends any seek drag; the return value is always false.
        /// </summary>
        public bool on_lift(PointF pt)
        {
            playBtn.on_lift(pt);
            stopBtn.on_lift(pt);
            State = vcrModes.none;
            return false;
        }

        /// <summary>
        /// Buttons take priority over the track; a press on the track enters seek mode and runs
        /// update at once, so a single click jumps the cursor there.
        /// </summary>
        public bool on_press(PointF pt)
        {
            if (playBtn.on_press(pt))
                return true;

            if (stopBtn.on_press(pt))
                return true;

            if (extendedTrackbRc.Contains(pt))
            {
                State = vcrModes.seek;
                this.update(pt.X, pt.Y, 1);

                return true;
            }
            
            State = vcrModes.none;
            return false;
        }

        /// <summary>
        /// Paint order matters: the pad first, then the buttons, then the progress strip clipped to
        /// the rounded track, and the outline and cursor last so they sit on top.
        /// </summary>
        public void render(Graphics g)
        {
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.FillPath(bgBrush, pad);
			
			playBtn.render(g);
			stopBtn.render(g);

			g.SetClip(trackbar);
			if (progress != null && progressSteps > 0)
			{
			    // Merges consecutive steps with equal state into one rectangle; e.g. [2,2,1,0]
			    // fills steps 0 to 1 when i reaches 2, step 2 when i reaches 3, and step 3 after
			    // the loop.
			    int runStart = 0;
                int runEnd = -1;

			    int prevState = progress[0];
				for (int i = 1; i < progressSteps; i++)
				{
					if (progress[i] != prevState)
                        runEnd = i-1;
                    else if (i == progressSteps-1)
                        runEnd = i;
                    if (runEnd != -1)
				    {
                        // Horizontal extent is scaled from step indexes to track width; the
                        // vertical inset keeps the fill inside the outline.
                        g.FillRectangle((prevState == 2) ? progressBr2 : ((prevState == 1) ? progressBr1 : progressBr0),
                            (trackbRc.X + ((trackbRc.Width * runStart) / progressSteps)), cursorRc.Y+2, (trackbRc.Width * (runEnd + 1 - runStart) / progressSteps), cursorRc.Height - 3.5F);
                        runStart = i;
                        runEnd = -1;
                        prevState = progress[i];
                    }
				}
				// A last step whose state differs from the one before it, or a single step, is a
				// run of its own.
				if (runStart == progressSteps - 1 && (runStart == 0 || prevState != progress[runStart - 1]))
                    g.FillRectangle((prevState == 2) ? progressBr2 : ((prevState == 1) ? progressBr1 : progressBr0),
                        (trackbRc.X + ((trackbRc.Width * runStart) / progressSteps)), cursorRc.Y+2, (trackbRc.Width / progressSteps), cursorRc.Height - 3.5F);
			}

			g.ResetClip();
			g.DrawPath(tbPen, trackbar);
			// Centres the cursor image on the current fraction of the track and draws it at 80
			// percent opacity.
			Gems.drawImageAlpha(g, cursorBmp, trackbRc.X + cursorPos * trackbRc.Width - cursorBmp.Width / 2, trackbRc.Y + trackbRc.Height / 2 - cursorBmp.Height / 2, cursorBmp.Width, cursorBmp.Height,  0.8F);
            g.SmoothingMode = SmoothingMode.Default;
        }
	}
}
