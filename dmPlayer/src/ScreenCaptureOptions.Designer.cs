namespace dmPlayer
{
    partial class ScreenCaptureOptions
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.fixedWindowSizeCheck = new System.Windows.Forms.CheckBox();
            this.fixedWindowWidthText = new System.Windows.Forms.TextBox();
            this.x = new System.Windows.Forms.Label();
            this.fixedWindowHeightText = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.playbackSpeedText = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.maxDownsamplingText = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.fakePointerCheck = new System.Windows.Forms.CheckBox();
            this.videoOpacityText = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // fixedWindowSizeCheck
            // 
            this.fixedWindowSizeCheck.AutoSize = true;
            this.fixedWindowSizeCheck.Location = new System.Drawing.Point(12, 93);
            this.fixedWindowSizeCheck.Name = "fixedWindowSizeCheck";
            this.fixedWindowSizeCheck.Size = new System.Drawing.Size(147, 21);
            this.fixedWindowSizeCheck.TabIndex = 0;
            this.fixedWindowSizeCheck.Text = "Fixed Window Size";
            this.fixedWindowSizeCheck.UseVisualStyleBackColor = true;
            this.fixedWindowSizeCheck.CheckedChanged += new System.EventHandler(this.fixedWindowSizeCheck_CheckedChanged);
            // 
            // fixedWindowWidthText
            // 
            this.fixedWindowWidthText.Location = new System.Drawing.Point(165, 92);
            this.fixedWindowWidthText.Name = "fixedWindowWidthText";
            this.fixedWindowWidthText.Size = new System.Drawing.Size(46, 22);
            this.fixedWindowWidthText.TabIndex = 1;
            this.fixedWindowWidthText.Text = "640";
            this.fixedWindowWidthText.TextChanged += new System.EventHandler(this.fixedWindowWidthText_TextChanged);
            // 
            // x
            // 
            this.x.AutoSize = true;
            this.x.Location = new System.Drawing.Point(213, 94);
            this.x.Name = "x";
            this.x.Size = new System.Drawing.Size(14, 17);
            this.x.TabIndex = 2;
            this.x.Text = "x";
            // 
            // fixedWindowHeightText
            // 
            this.fixedWindowHeightText.Location = new System.Drawing.Point(228, 92);
            this.fixedWindowHeightText.Name = "fixedWindowHeightText";
            this.fixedWindowHeightText.Size = new System.Drawing.Size(46, 22);
            this.fixedWindowHeightText.TabIndex = 3;
            this.fixedWindowHeightText.Text = "480";
            this.fixedWindowHeightText.TextChanged += new System.EventHandler(this.fixedWindowHeightText_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 175);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(110, 17);
            this.label1.TabIndex = 4;
            this.label1.Text = "Playback Speed";
            // 
            // playbackSpeedText
            // 
            this.playbackSpeedText.Location = new System.Drawing.Point(142, 175);
            this.playbackSpeedText.Name = "playbackSpeedText";
            this.playbackSpeedText.Size = new System.Drawing.Size(46, 22);
            this.playbackSpeedText.TabIndex = 5;
            this.playbackSpeedText.Text = "1.0";
            this.playbackSpeedText.TextChanged += new System.EventHandler(this.playbackSpeedText_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(128, 176);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(14, 17);
            this.label2.TabIndex = 6;
            this.label2.Text = "x";
            // 
            // maxDownsamplingText
            // 
            this.maxDownsamplingText.Location = new System.Drawing.Point(142, 134);
            this.maxDownsamplingText.Name = "maxDownsamplingText";
            this.maxDownsamplingText.Size = new System.Drawing.Size(46, 22);
            this.maxDownsamplingText.TabIndex = 8;
            this.maxDownsamplingText.Text = "20";
            this.maxDownsamplingText.TextChanged += new System.EventHandler(this.maxDownsamplingText_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(11, 134);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(128, 17);
            this.label3.TabIndex = 7;
            this.label3.Text = "Max Downsampling";
            // 
            // fakePointerCheck
            // 
            this.fakePointerCheck.AutoSize = true;
            this.fakePointerCheck.Checked = true;
            this.fakePointerCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.fakePointerCheck.Location = new System.Drawing.Point(12, 12);
            this.fakePointerCheck.Name = "fakePointerCheck";
            this.fakePointerCheck.Size = new System.Drawing.Size(126, 21);
            this.fakePointerCheck.TabIndex = 12;
            this.fakePointerCheck.Text = "Custom Pointer";
            this.fakePointerCheck.UseVisualStyleBackColor = true;
            this.fakePointerCheck.CheckedChanged += new System.EventHandler(this.fakePointerCheck_CheckedChanged);
            // 
            // videoOpacityText
            // 
            this.videoOpacityText.Location = new System.Drawing.Point(142, 52);
            this.videoOpacityText.Name = "videoOpacityText";
            this.videoOpacityText.Size = new System.Drawing.Size(46, 22);
            this.videoOpacityText.TabIndex = 14;
            this.videoOpacityText.Text = "1.0";
            this.videoOpacityText.TextChanged += new System.EventHandler(this.videoOpacityText_TextChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(9, 52);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(101, 17);
            this.label4.TabIndex = 13;
            this.label4.Text = "Video Contrast";
            // 
            // ScreenCaptureOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 209);
            this.Controls.Add(this.videoOpacityText);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.fakePointerCheck);
            this.Controls.Add(this.maxDownsamplingText);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.playbackSpeedText);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.fixedWindowHeightText);
            this.Controls.Add(this.x);
            this.Controls.Add(this.fixedWindowWidthText);
            this.Controls.Add(this.fixedWindowSizeCheck);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "ScreenCaptureOptions";
            this.Text = "Screen Capture Options";
            this.Load += new System.EventHandler(this.ScreenCaptureOptions_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ScreenCaptureOptions_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        public bool fixedWindowSize;
        public int fixedWindowWidth;
        public int fixedWindowHeight;
        public float playbackSpeed;
        public int maxDownsampling;
        public bool fakePointer;
        private System.Windows.Forms.CheckBox fixedWindowSizeCheck;
        private System.Windows.Forms.TextBox fixedWindowWidthText;
        private System.Windows.Forms.Label x;
        private System.Windows.Forms.TextBox fixedWindowHeightText;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox playbackSpeedText;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox maxDownsamplingText;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox fakePointerCheck;
        private System.Windows.Forms.TextBox videoOpacityText;
        private System.Windows.Forms.Label label4;
        public float videoOpacity;
    }
}
