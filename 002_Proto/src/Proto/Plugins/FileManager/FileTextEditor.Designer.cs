namespace Proto.Plugins.FileManager
{
	partial class FileTextEditor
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

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.statusLabel = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.RichTextBox();
			this.searchPanel = new System.Windows.Forms.Panel();
			this.prevButton = new System.Windows.Forms.Button();
			this.nextButton = new System.Windows.Forms.Button();
			this.searchTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.searchPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// statusLabel
			// 
			this.statusLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.statusLabel.BackColor = System.Drawing.Color.Black;
			this.statusLabel.ForeColor = System.Drawing.Color.White;
			this.statusLabel.Location = new System.Drawing.Point(-5, 574);
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Size = new System.Drawing.Size(905, 32);
			this.statusLabel.TabIndex = 0;
			this.statusLabel.Text = "label1";
			this.statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textBox1
			// 
			this.textBox1.AcceptsTab = true;
			this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox1.BackColor = System.Drawing.Color.Black;
			this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBox1.ForeColor = System.Drawing.Color.White;
			this.textBox1.Location = new System.Drawing.Point(6, 0);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(887, 571);
			this.textBox1.TabIndex = 4;
			this.textBox1.Text = "";
			this.textBox1.Enter += new System.EventHandler(this.textBox1_Enter);
			this.textBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox1_KeyDown);
			// 
			// searchPanel
			// 
			this.searchPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.searchPanel.BackColor = System.Drawing.Color.Black;
			this.searchPanel.Controls.Add(this.prevButton);
			this.searchPanel.Controls.Add(this.nextButton);
			this.searchPanel.Controls.Add(this.searchTextBox);
			this.searchPanel.Controls.Add(this.label1);
			this.searchPanel.ForeColor = System.Drawing.Color.White;
			this.searchPanel.Location = new System.Drawing.Point(6, 571);
			this.searchPanel.Name = "searchPanel";
			this.searchPanel.Size = new System.Drawing.Size(383, 35);
			this.searchPanel.TabIndex = 6;
			this.searchPanel.Visible = false;
			// 
			// prevButton
			// 
			this.prevButton.Location = new System.Drawing.Point(255, 8);
			this.prevButton.Name = "prevButton";
			this.prevButton.Size = new System.Drawing.Size(54, 20);
			this.prevButton.TabIndex = 9;
			this.prevButton.Text = "prev";
			this.prevButton.UseVisualStyleBackColor = true;
			this.prevButton.Click += new System.EventHandler(this.prevButton_Click);
			// 
			// nextButton
			// 
			this.nextButton.Location = new System.Drawing.Point(315, 8);
			this.nextButton.Name = "nextButton";
			this.nextButton.Size = new System.Drawing.Size(54, 20);
			this.nextButton.TabIndex = 9;
			this.nextButton.Text = "next";
			this.nextButton.UseVisualStyleBackColor = true;
			this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
			// 
			// searchTextBox
			// 
			this.searchTextBox.Location = new System.Drawing.Point(58, 8);
			this.searchTextBox.Name = "searchTextBox";
			this.searchTextBox.Size = new System.Drawing.Size(191, 20);
			this.searchTextBox.TabIndex = 8;
			this.searchTextBox.TextChanged += new System.EventHandler(this.searchTextBox_TextChanged);
			this.searchTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.searchTextBox_KeyDown);
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label1.Location = new System.Drawing.Point(8, 6);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(69, 24);
			this.label1.TabIndex = 7;
			this.label1.Text = "search:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// FileTextEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Black;
			this.ClientSize = new System.Drawing.Size(900, 608);
			this.Controls.Add(this.searchPanel);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.statusLabel);
			this.Name = "FileTextEditor";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.searchPanel.ResumeLayout(false);
			this.searchPanel.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Label statusLabel;
		private System.Windows.Forms.RichTextBox textBox1;
		private System.Windows.Forms.Panel searchPanel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox searchTextBox;
		private System.Windows.Forms.Button prevButton;
		private System.Windows.Forms.Button nextButton;
	}
}
