/*
 * Keeps screen-capture settings in public fields and copies them from the dialog whenever any
 * control changes. syncFromDialog is where the controls are parsed. Each change handler calls it,
 * and the constructor calls it once so the fields start from the designer's defaults. Besides
 * filling the fields, it passes downsampling and playback speed to VideoSource.VideoFileSource and
 * picks the cursor bitmap on vcrbox.
 */
using System;
using System.Windows.Forms;

namespace dmPlayer
{
    public partial class ScreenCaptureOptions : Form
    {
        public ScreenCaptureOptions()
        {
            InitializeComponent();
            syncFromDialog();
        }

        public void syncFromDialog()
        {
            fixedWindowSize = fixedWindowSizeCheck.Checked;
            fakePointer = fakePointerCheck.Checked;
            // On unparsable text, width and height keep their previous values instead of falling
            // back to a default. Before any successful parse, that value is 0.
            int width;
            if (Int32.TryParse(fixedWindowWidthText.Text, out width))
                fixedWindowWidth = width;
            int height;
            if (Int32.TryParse(fixedWindowHeightText.Text, out height))
                fixedWindowHeight = height;
            try
            {
                playbackSpeed = float.Parse(playbackSpeedText.Text);
                // A speed of zero becomes 1. Negative speeds are kept. float.Parse uses the
                // current culture's number format.
                if (playbackSpeed == 0f)
                    playbackSpeed = 1;
            }
            catch (Exception ex)
            {
                playbackSpeed = 1.0f;
            }
            try
            {
                maxDownsampling = Int32.Parse(maxDownsamplingText.Text);
            }
            catch (Exception ex)
            {
                maxDownsampling = 20;
            }
            try
            {
                videoOpacity = float.Parse(videoOpacityText.Text);
                // Only the upper bound is clamped, so values below zero are kept.
                if (videoOpacity > 1.0f)
                    videoOpacity = 1.0f;
            }
            catch (Exception ex)
            {
                videoOpacity = 1.0f;
            }

            // This runs on every keystroke, so each intermediate value typed is applied at once.
            // For example, typing "0" in the speed box sets the speed to 1.
            VideoSource.VideoFileSource.setMaxDownsampling(maxDownsampling);
            VideoSource.VideoFileSource.setPlaybackSpeed(playbackSpeed);
            // Checked selects the big cursor bitmap, unchecked the small one.
            if (fakePointer)
                vcrbox.cursorBmp = vcrbox.cursorBigBmp;
            else
                vcrbox.cursorBmp = vcrbox.cursorSmallBmp;
        }





        private void fixedWindowSizeCheck_CheckedChanged(object sender, EventArgs e)
        {
            syncFromDialog();

        }

        private void fixedWindowWidthText_TextChanged(object sender, EventArgs e)
        {
            syncFromDialog();

        }

        private void fixedWindowHeightText_TextChanged(object sender, EventArgs e)
        {
            syncFromDialog();

        }

        private void playbackSpeedText_TextChanged(object sender, EventArgs e)
        {
            syncFromDialog();
        }

        private void maxDownsamplingText_TextChanged(object sender, EventArgs e)
        {
            syncFromDialog();
        }

        private void label5_Click(object sender, EventArgs e)
        {
            syncFromDialog();
        }

        private void fakePointerCheck_CheckedChanged(object sender, EventArgs e)
        {
            syncFromDialog();
        }

        private void videoOpacityText_TextChanged(object sender, EventArgs e)
        {
            syncFromDialog();
        }

        private void ScreenCaptureOptions_Load(object sender, EventArgs e)
        {

        }

        // The window is shared, so closing it only hides it.
        private void ScreenCaptureOptions_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only closes the user starts are cancelled and turned into a hide.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }



    }
}
