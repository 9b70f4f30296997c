/*
 * SetExtractor copies the renderer's opacities, trajectory visibility and relative-motions flag,
 * plus the extractor's two debug flags, into the controls. setting_Changed is a change handler
 * that calls syncFromDialog, which writes every control back to those same objects. Both methods
 * read extractor.renderer afresh, so the dialog holds no settings of its own. SetExtractor must
 * run before edits take effect, because syncFromDialog returns while extractor is null.
 */
using System;
using System.Windows.Forms;

namespace VideoMotion.SIFTFlow
{
    /// <summary>
    /// The settings window of the SIFT overlay: it shows the settings of one extractor and its
    /// renderer, and applies each edit at once. A field that doesn't parse keeps its value.
    /// </summary>
    public partial class SIFTConfig : Form
    {
        private SIFTFlowExtractor extractor;
        /// <summary>
        /// Set only while SetExtractor fills the controls; if it stayed true, syncFromDialog would
        /// ignore every later edit.
        /// </summary>
        private bool loading = false;

        public SIFTConfig()
        {
            InitializeComponent();
        }

        public void SetExtractor(SIFTFlowExtractor extractor)
        {
            this.extractor = extractor;
            SIFTFlowRenderer r = extractor.renderer;
            // Filling the fields raises their change events, which must not write back half-filled
            // settings.
            loading = true;
            videoOpacityText.Text = r.videoOpacity.ToString();
            workingBitmapOpacityText.Text = r.workingBitmapOpacity.ToString();
            keypointOpacityText.Text = r.keypointOpacity.ToString();
            outgoingMatchesOpacityText.Text = r.outgoingMatchesOpacity.ToString();
            incomingMatchesOpacityText.Text = r.incomingMatchesOpacity.ToString();
            flowArrowsOpacityText.Text = r.flowArrowsOpacity.ToString();
            boundsOpacityText.Text = r.boundsOpacity.ToString();
            arrowsOpacityText.Text = r.arrowsOpacity.ToString();
            trajectoryOpacityText.Text = r.trajectoryOpacity.ToString();
            speedPlotOpacityText.Text = r.speedPlotOpacity.ToString();
            trajectoryVisibilityText.Text = r.trajectoryVisibility.ToString();
            relativeMotionsCheck.Checked = r.relativeMotions;
            showDebugInfoCheck.Checked = extractor.ShowDebugInfo;
            keepDebugInfoCheck.Checked = extractor.KeepDebugInfo;
            loading = false;
        }

        /// <summary>
        /// Runs on every edit, so each keystroke applies at once.
        /// </summary>
        public void syncFromDialog()
        {
            // Edits made before SetExtractor has given the dialog a target are dropped.
            if (loading || extractor == null)
                return;
            SIFTFlowRenderer r = extractor.renderer;
            // All fields are written back on each call, not only the edited one, so a box that
            // doesn't parse, such as an empty one or a lone minus sign, leaves its setting as it
            // was.
            r.videoOpacity = parse(videoOpacityText, r.videoOpacity);
            r.workingBitmapOpacity = parse(workingBitmapOpacityText, r.workingBitmapOpacity);
            r.keypointOpacity = parse(keypointOpacityText, r.keypointOpacity);
            r.outgoingMatchesOpacity = parse(outgoingMatchesOpacityText, r.outgoingMatchesOpacity);
            r.incomingMatchesOpacity = parse(incomingMatchesOpacityText, r.incomingMatchesOpacity);
            r.flowArrowsOpacity = parse(flowArrowsOpacityText, r.flowArrowsOpacity);
            r.boundsOpacity = parse(boundsOpacityText, r.boundsOpacity);
            r.arrowsOpacity = parse(arrowsOpacityText, r.arrowsOpacity);
            r.trajectoryOpacity = parse(trajectoryOpacityText, r.trajectoryOpacity);
            r.speedPlotOpacity = parse(speedPlotOpacityText, r.speedPlotOpacity);
            r.trajectoryVisibility = parse(trajectoryVisibilityText, r.trajectoryVisibility);
            r.relativeMotions = relativeMotionsCheck.Checked;
            extractor.ShowDebugInfo = showDebugInfoCheck.Checked;
            // The extractor's KeepDebugInfo setter runs on every edit, even when this box was not
            // touched.
            extractor.KeepDebugInfo = keepDebugInfoCheck.Checked;
        }

        private static float parse(TextBox text, float value)
        {
            float parsed;
            return float.TryParse(text.Text, out parsed) ? parsed : value;
        }

        private void setting_Changed(object sender, EventArgs e)
        {
            syncFromDialog();
        }

        // The window is shared, so closing it only hides it.
        private void SIFTConfig_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Other close reasons, such as the application exiting, are not cancelled and close
            // the window for real.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
