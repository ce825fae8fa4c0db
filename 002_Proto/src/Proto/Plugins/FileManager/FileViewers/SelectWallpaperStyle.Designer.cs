namespace Proto.Plugins.FileManager.FileViewers
{
    partial class SelectWallpaperStyle
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectWallpaperStyle));
            this.centerLabel = new System.Windows.Forms.Label();
            this.tileLabel = new System.Windows.Forms.Label();
            this.stretchLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // centerLabel
            // 
            this.centerLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.centerLabel.Location = new System.Drawing.Point(12, 49);
            this.centerLabel.Name = "centerLabel";
            this.centerLabel.Size = new System.Drawing.Size(247, 25);
            this.centerLabel.TabIndex = 0;
            this.centerLabel.Text = "Center";
            this.centerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tileLabel
            // 
            this.tileLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tileLabel.Location = new System.Drawing.Point(12, 87);
            this.tileLabel.Name = "tileLabel";
            this.tileLabel.Size = new System.Drawing.Size(247, 25);
            this.tileLabel.TabIndex = 0;
            this.tileLabel.Text = "Tile";
            this.tileLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // stretchLabel
            // 
            this.stretchLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.stretchLabel.Location = new System.Drawing.Point(12, 11);
            this.stretchLabel.Name = "stretchLabel";
            this.stretchLabel.Size = new System.Drawing.Size(247, 25);
            this.stretchLabel.TabIndex = 0;
            this.stretchLabel.Text = "Stretch";
            this.stretchLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // SelectWallpaperStyle
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(271, 122);
            this.ControlBox = false;
            this.Controls.Add(this.tileLabel);
            this.Controls.Add(this.stretchLabel);
            this.Controls.Add(this.centerLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SelectWallpaperStyle";
            this.Text = "SelectWallpaperStyle";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.SelectWallpaperStyle_Paint);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SelectWallpaperStyle_KeyDown);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label centerLabel;
        private System.Windows.Forms.Label tileLabel;
        private System.Windows.Forms.Label stretchLabel;
    }
}
