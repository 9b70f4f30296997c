namespace VideoMotion.SIFTFlow
{
    partial class SIFTConfig
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.videoOpacityLabel = new System.Windows.Forms.Label();
            this.videoOpacityText = new System.Windows.Forms.TextBox();
            this.workingBitmapOpacityLabel = new System.Windows.Forms.Label();
            this.workingBitmapOpacityText = new System.Windows.Forms.TextBox();
            this.keypointOpacityLabel = new System.Windows.Forms.Label();
            this.keypointOpacityText = new System.Windows.Forms.TextBox();
            this.outgoingMatchesOpacityLabel = new System.Windows.Forms.Label();
            this.outgoingMatchesOpacityText = new System.Windows.Forms.TextBox();
            this.incomingMatchesOpacityLabel = new System.Windows.Forms.Label();
            this.incomingMatchesOpacityText = new System.Windows.Forms.TextBox();
            this.flowArrowsOpacityLabel = new System.Windows.Forms.Label();
            this.flowArrowsOpacityText = new System.Windows.Forms.TextBox();
            this.boundsOpacityLabel = new System.Windows.Forms.Label();
            this.boundsOpacityText = new System.Windows.Forms.TextBox();
            this.arrowsOpacityLabel = new System.Windows.Forms.Label();
            this.arrowsOpacityText = new System.Windows.Forms.TextBox();
            this.trajectoryOpacityLabel = new System.Windows.Forms.Label();
            this.trajectoryOpacityText = new System.Windows.Forms.TextBox();
            this.speedPlotOpacityLabel = new System.Windows.Forms.Label();
            this.speedPlotOpacityText = new System.Windows.Forms.TextBox();
            this.trajectoryVisibilityLabel = new System.Windows.Forms.Label();
            this.trajectoryVisibilityText = new System.Windows.Forms.TextBox();
            this.relativeMotionsCheck = new System.Windows.Forms.CheckBox();
            this.showDebugInfoCheck = new System.Windows.Forms.CheckBox();
            this.keepDebugInfoCheck = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // videoOpacityLabel
            // 
            this.videoOpacityLabel.AutoSize = true;
            this.videoOpacityLabel.Location = new System.Drawing.Point(12, 15);
            this.videoOpacityLabel.Name = "videoOpacityLabel";
            this.videoOpacityLabel.TabIndex = 0;
            this.videoOpacityLabel.Text = "Video opacity";
            // 
            // videoOpacityText
            // 
            this.videoOpacityText.Location = new System.Drawing.Point(200, 12);
            this.videoOpacityText.Name = "videoOpacityText";
            this.videoOpacityText.Size = new System.Drawing.Size(60, 22);
            this.videoOpacityText.TabIndex = 1;
            this.videoOpacityText.TextChanged += new System.EventHandler(this.setting_Changed);
            // 
            // workingBitmapOpacityLabel
            // 
            this.workingBitmapOpacityLabel.AutoSize = true;
            this.workingBitmapOpacityLabel.Location = new System.Drawing.Point(12, 43);
            this.workingBitmapOpacityLabel.Name = "workingBitmapOpacityLabel";
            this.workingBitmapOpacityLabel.TabIndex = 2;
            this.workingBitmapOpacityLabel.Text = "Working bitmap opacity";
            // 
            // workingBitmapOpacityText
            // 
            this.workingBitmapOpacityText.Location = new System.Drawing.Point(200, 40);
            this.workingBitmapOpacityText.Name = "workingBitmapOpacityText";
            this.workingBitmapOpacityText.Size = new System.Drawing.Size(60, 22);
            this.workingBitmapOpacityText.TabIndex = 3;
            this.workingBitmapOpacityText.TextChanged += new System.EventHandler(this.setting_Changed);
            // 
            // keypointOpacityLabel
            // 
            this.keypointOpacityLabel.AutoSize = true;
            this.keypointOpacityLabel.Location = new System.Drawing.Point(12, 71);
            this.keypointOpacityLabel.Name = "keypointOpacityLabel";
            this.keypointOpacityLabel.TabIndex = 4;
            this.keypointOpacityLabel.Text = "Keypoint opacity";
            // 
            // keypointOpacityText
            // 
            this.keypointOpacityText.Location = new System.Drawing.Point(200, 68);
            this.keypointOpacityText.Name = "keypointOpacityText";
            this.keypointOpacityText.Size = new System.Drawing.Size(60, 22);
            this.keypointOpacityText.TabIndex = 5;
            this.keypointOpacityText.TextChanged += new System.EventHandler(this.setting_Changed);
            // 
            // outgoingMatchesOpacityLabel
            // 
            this.outgoingMatchesOpacityLabel.AutoSize = true;
            this.outgoingMatchesOpacityLabel.Location = new System.Drawing.Point(12, 99);
            this.outgoingMatchesOpacityLabel.Name = "outgoingMatchesOpacityLabel";
            this.outgoingMatchesOpacityLabel.TabIndex = 6;
            this.outgoingMatchesOpacityLabel.Text = "Outgoing matches opacity";
            // 
            // outgoingMatchesOpacityText
            // 
            this.outgoingMatchesOpacityText.Location = new System.Drawing.Point(200, 96);
            this.outgoingMatchesOpacityText.Name = "outgoingMatchesOpacityText";
            this.outgoingMatchesOpacityText.Size = new System.Drawing.Size(60, 22);
            this.outgoingMatchesOpacityText.TabIndex = 7;
            this.outgoingMatchesOpacityText.TextChanged += new System.EventHandler(this.setting_Changed);
            // 
            // incomingMatchesOpacityLabel
            // 
            this.incomingMatchesOpacityLabel.AutoSize = true;
            this.incomingMatchesOpacityLabel.Location = new System.Drawing.Point(12, 127);
            this.incomingMatchesOpacityLabel.Name = "incomingMatchesOpacityLabel";
            this.incomingMatchesOpacityLabel.TabIndex = 8;
            this.incomingMatchesOpacityLabel.Text = "Incoming matches opacity";
            // 
            // incomingMatchesOpacityText
            // 
            this.incomingMatchesOpacityText.Location = new System.Drawing.Point(200, 124);
            this.incomingMatchesOpacityText.Name = "incomingMatchesOpacityText";
            this.incomingMatchesOpacityText.Size = new System.Drawing.Size(60, 22);
            this.incomingMatchesOpacityText.TabIndex = 9;
            this.incomingMatchesOpacityText.TextChanged += new System.EventHandler(this.setting_Changed);
            // 
            // flowArrowsOpacityLabel
            // 
            this.flowArrowsOpacityLabel.AutoSize = true;
            this.flowArrowsOpacityLabel.Location = new System.Drawing.Point(12, 155);
            this.flowArrowsOpacityLabel.Name = "flowArrowsOpacityLabel";
            this.flowArrowsOpacityLabel.TabIndex = 10;
            this.flowArrowsOpacityLabel.Text = "Flow arrows opacity";
            // 
            // flowArrowsOpacityText
            // 
            this.flowArrowsOpacityText.Location = new System.Drawing.Point(200, 152);
            this.flowArrowsOpacityText.Name = "flowArrowsOpacityText";
            this.flowArrowsOpacityText.Size = new System.Drawing.Size(60, 22);
            this.flowArrowsOpacityText.TabIndex = 11;
            this.flowArrowsOpacityText.TextChanged += new System.EventHandler(this.setting_Changed);
            // 
            // boundsOpacityLabel
            // 
            this.boundsOpacityLabel.AutoSize = true;
            this.boundsOpacityLabel.Location = new System.Drawing.Point(12, 183);
            this.boundsOpacityLabel.Name = "boundsOpacityLabel";
            this.boundsOpacityLabel.TabIndex = 12;
            this.boundsOpacityLabel.Text = "Keypoint bounds opacity";
            // 
            // boundsOpacityText
            // 
            this.boundsOpacityText.Location = new System.Drawing.Point(200, 180);
            this.boundsOpacityText.Name = "boundsOpacityText";
            this.boundsOpacityText.Size = new System.Drawing.Size(60, 22);
            this.boundsOpacityText.TabIndex = 13;
            this.boundsOpacityText.TextChanged += new System.EventHandler(this.setting_Changed);
            // 
            // arrowsOpacityLabel
            // 
            this.arrowsOpacityLabel.AutoSize = true;
            this.arrowsOpacityLabel.Location = new System.Drawing.Point(12, 211);
            this.arrowsOpacityLabel.Name = "arrowsOpacityLabel";
            this.arrowsOpacityLabel.TabIndex = 14;
            this.arrowsOpacityLabel.Text = "Match arrows opacity";
            // 
            // arrowsOpacityText
            // 
            this.arrowsOpacityText.Location = new System.Drawing.Point(200, 208);
            this.arrowsOpacityText.Name = "arrowsOpacityText";
            this.arrowsOpacityText.Size = new System.Drawing.Size(60, 22);
            this.arrowsOpacityText.TabIndex = 15;
            this.arrowsOpacityText.TextChanged += new System.EventHandler(this.setting_Changed);
            // 
            // trajectoryOpacityLabel
            // 
            this.trajectoryOpacityLabel.AutoSize = true;
            this.trajectoryOpacityLabel.Location = new System.Drawing.Point(12, 239);
            this.trajectoryOpacityLabel.Name = "trajectoryOpacityLabel";
            this.trajectoryOpacityLabel.TabIndex = 16;
            this.trajectoryOpacityLabel.Text = "Trajectory opacity";
            // 
            // trajectoryOpacityText
            // 
            this.trajectoryOpacityText.Location = new System.Drawing.Point(200, 236);
            this.trajectoryOpacityText.Name = "trajectoryOpacityText";
            this.trajectoryOpacityText.Size = new System.Drawing.Size(60, 22);
            this.trajectoryOpacityText.TabIndex = 17;
            this.trajectoryOpacityText.TextChanged += new System.EventHandler(this.setting_Changed);
            // 
            // speedPlotOpacityLabel
            // 
            this.speedPlotOpacityLabel.AutoSize = true;
            this.speedPlotOpacityLabel.Location = new System.Drawing.Point(12, 267);
            this.speedPlotOpacityLabel.Name = "speedPlotOpacityLabel";
            this.speedPlotOpacityLabel.TabIndex = 18;
            this.speedPlotOpacityLabel.Text = "Speed plot opacity";
            // 
            // speedPlotOpacityText
            // 
            this.speedPlotOpacityText.Location = new System.Drawing.Point(200, 264);
            this.speedPlotOpacityText.Name = "speedPlotOpacityText";
            this.speedPlotOpacityText.Size = new System.Drawing.Size(60, 22);
            this.speedPlotOpacityText.TabIndex = 19;
            this.speedPlotOpacityText.TextChanged += new System.EventHandler(this.setting_Changed);
            // 
            // trajectoryVisibilityLabel
            // 
            this.trajectoryVisibilityLabel.AutoSize = true;
            this.trajectoryVisibilityLabel.Location = new System.Drawing.Point(12, 295);
            this.trajectoryVisibilityLabel.Name = "trajectoryVisibilityLabel";
            this.trajectoryVisibilityLabel.TabIndex = 20;
            this.trajectoryVisibilityLabel.Text = "Trajectory visibility";
            // 
            // trajectoryVisibilityText
            // 
            this.trajectoryVisibilityText.Location = new System.Drawing.Point(200, 292);
            this.trajectoryVisibilityText.Name = "trajectoryVisibilityText";
            this.trajectoryVisibilityText.Size = new System.Drawing.Size(60, 22);
            this.trajectoryVisibilityText.TabIndex = 21;
            this.trajectoryVisibilityText.TextChanged += new System.EventHandler(this.setting_Changed);
            // 
            // relativeMotionsCheck
            // 
            this.relativeMotionsCheck.AutoSize = true;
            this.relativeMotionsCheck.Location = new System.Drawing.Point(12, 320);
            this.relativeMotionsCheck.Name = "relativeMotionsCheck";
            this.relativeMotionsCheck.TabIndex = 22;
            this.relativeMotionsCheck.Text = "Relative motions";
            this.relativeMotionsCheck.UseVisualStyleBackColor = true;
            this.relativeMotionsCheck.CheckedChanged += new System.EventHandler(this.setting_Changed);
            // 
            // showDebugInfoCheck
            // 
            this.showDebugInfoCheck.AutoSize = true;
            this.showDebugInfoCheck.Location = new System.Drawing.Point(12, 346);
            this.showDebugInfoCheck.Name = "showDebugInfoCheck";
            this.showDebugInfoCheck.TabIndex = 23;
            this.showDebugInfoCheck.Text = "Show debug info";
            this.showDebugInfoCheck.UseVisualStyleBackColor = true;
            this.showDebugInfoCheck.CheckedChanged += new System.EventHandler(this.setting_Changed);
            // 
            // keepDebugInfoCheck
            // 
            this.keepDebugInfoCheck.AutoSize = true;
            this.keepDebugInfoCheck.Location = new System.Drawing.Point(12, 372);
            this.keepDebugInfoCheck.Name = "keepDebugInfoCheck";
            this.keepDebugInfoCheck.TabIndex = 24;
            this.keepDebugInfoCheck.Text = "Keep debug info";
            this.keepDebugInfoCheck.UseVisualStyleBackColor = true;
            this.keepDebugInfoCheck.CheckedChanged += new System.EventHandler(this.setting_Changed);
            // 
            // SIFTConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(276, 406);
            this.Controls.Add(this.videoOpacityLabel);
            this.Controls.Add(this.videoOpacityText);
            this.Controls.Add(this.workingBitmapOpacityLabel);
            this.Controls.Add(this.workingBitmapOpacityText);
            this.Controls.Add(this.keypointOpacityLabel);
            this.Controls.Add(this.keypointOpacityText);
            this.Controls.Add(this.outgoingMatchesOpacityLabel);
            this.Controls.Add(this.outgoingMatchesOpacityText);
            this.Controls.Add(this.incomingMatchesOpacityLabel);
            this.Controls.Add(this.incomingMatchesOpacityText);
            this.Controls.Add(this.flowArrowsOpacityLabel);
            this.Controls.Add(this.flowArrowsOpacityText);
            this.Controls.Add(this.boundsOpacityLabel);
            this.Controls.Add(this.boundsOpacityText);
            this.Controls.Add(this.arrowsOpacityLabel);
            this.Controls.Add(this.arrowsOpacityText);
            this.Controls.Add(this.trajectoryOpacityLabel);
            this.Controls.Add(this.trajectoryOpacityText);
            this.Controls.Add(this.speedPlotOpacityLabel);
            this.Controls.Add(this.speedPlotOpacityText);
            this.Controls.Add(this.trajectoryVisibilityLabel);
            this.Controls.Add(this.trajectoryVisibilityText);
            this.Controls.Add(this.relativeMotionsCheck);
            this.Controls.Add(this.showDebugInfoCheck);
            this.Controls.Add(this.keepDebugInfoCheck);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "SIFTConfig";
            this.Text = "SIFT Config";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SIFTConfig_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.Label videoOpacityLabel;
        private System.Windows.Forms.TextBox videoOpacityText;
        private System.Windows.Forms.Label workingBitmapOpacityLabel;
        private System.Windows.Forms.TextBox workingBitmapOpacityText;
        private System.Windows.Forms.Label keypointOpacityLabel;
        private System.Windows.Forms.TextBox keypointOpacityText;
        private System.Windows.Forms.Label outgoingMatchesOpacityLabel;
        private System.Windows.Forms.TextBox outgoingMatchesOpacityText;
        private System.Windows.Forms.Label incomingMatchesOpacityLabel;
        private System.Windows.Forms.TextBox incomingMatchesOpacityText;
        private System.Windows.Forms.Label flowArrowsOpacityLabel;
        private System.Windows.Forms.TextBox flowArrowsOpacityText;
        private System.Windows.Forms.Label boundsOpacityLabel;
        private System.Windows.Forms.TextBox boundsOpacityText;
        private System.Windows.Forms.Label arrowsOpacityLabel;
        private System.Windows.Forms.TextBox arrowsOpacityText;
        private System.Windows.Forms.Label trajectoryOpacityLabel;
        private System.Windows.Forms.TextBox trajectoryOpacityText;
        private System.Windows.Forms.Label speedPlotOpacityLabel;
        private System.Windows.Forms.TextBox speedPlotOpacityText;
        private System.Windows.Forms.Label trajectoryVisibilityLabel;
        private System.Windows.Forms.TextBox trajectoryVisibilityText;
        private System.Windows.Forms.CheckBox relativeMotionsCheck;
        private System.Windows.Forms.CheckBox showDebugInfoCheck;
        private System.Windows.Forms.CheckBox keepDebugInfoCheck;
    }
}
