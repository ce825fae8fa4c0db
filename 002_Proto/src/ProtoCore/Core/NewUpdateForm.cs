/*
 * Borderless, topmost window announcing a newer version. Download opens the downloads page, and
 * "Show me what's new" enlarges the form to show new features, fixes or changes. The constructor
 * applies theme colours and fonts, then reformats each list so entries from different modules are
 * separated by a blank line. The three list buttons swap which list the read-only text box shows.
 * On becoming visible the form moves to the screen corner beside the taskbar, and Paint draws a
 * one-pixel border in the highlight colour.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Proto.Core;
using System.Diagnostics;
using Proto.Core.Utilities;
using System.Security.Cryptography;

namespace ProtoCore.Core
{
	public class NewUpdateForm : Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label newVersionLabel;
		private Button updateButton;
		private Button showMoreButton;
		private Button newButton;
		private Button fixesButton;
		private Button changesButton;
		private TextBox textBox1;
		private Button closeButton;
		Color fg, bg, hc;
		Pen p;
		string[] newFeatures, fixes, changes;
		string version;

		public NewUpdateForm(string version, string[] newFeatures, string[] fixes, string[] changes)
		{
			InitializeComponent();

			this.newFeatures = newFeatures;
			this.fixes = fixes;
			this.changes = changes;
			this.version = version;

			Icon = GuiManager.MainWindow.Icon;
			fg = ((SolidBrush)GuiManager.Theme.Brushes["foreground"]).Color;
			bg = ((SolidBrush)GuiManager.Theme.Brushes["background"]).Color;
			hc = ((SolidBrush)GuiManager.Theme.Brushes["highlighted"]).Color;
			p = new Pen(hc);
			ForeColor = fg;
			BackColor = bg;

			newVersionLabel.Text = String.Format("New version: {0} is available (you have: {1})", version, Engine.Version);
			newVersionLabel.ForeColor = fg;
			newVersionLabel.BackColor = bg;
			newVersionLabel.Font = GuiManager.Theme.Fonts["file"];

			foreach (Button button in new Button[] { updateButton, showMoreButton,
				newButton, fixesButton, changesButton, closeButton })
			{
				button.Font = GuiManager.Theme.Fonts["file"];
				button.BackColor = bg;
				button.ForeColor = fg;
			}

			textBox1.Font = GuiManager.Theme.Fonts["file"];
			textBox1.ForeColor = hc;
			textBox1.BackColor = bg;

			// The fields set above are replaced here by copies with blank separator lines; every
			// entry must contain ':'.
			this.newFeatures = InsertLineBetweenModules(newFeatures);
			this.fixes = InsertLineBetweenModules(fixes);
			this.changes = InsertLineBetweenModules(changes);
		}

		private string[] InsertLineBetweenModules(string[] lines)
		{
			// Trace ["a: x","a: y","b: z"]: at i=2 the module changes, so "" is inserted there,
			// giving [a: x, a: y, "", b: z]. i then moves to "b: z", which matches, so each
			// boundary gets exactly one blank. No blank is added before the first line, and an
			// empty input gives an empty array.
			List<string> changes = new List<string>(lines);
			string moduleName = lines.Length > 0 ? GetModuleName(lines[0]) : null;
			for (int i = 0; i < changes.Count; i++)
			{
				string current = GetModuleName(changes[i]);
				if (moduleName != current)
				{
					moduleName = current;
					changes.Insert(i, "");
				}
			}
			return changes.ToArray();
		}

		private string GetModuleName(string str)
		{
			// The module name is the text before the first ':', so "Help: x" gives "Help". A line
			// without ':' makes Substring(0, -1) throw.
			int index = str.IndexOf(':');
			return str.Substring(0, index);
		}

		private void updateButton_Click(object sender, EventArgs e)
		{
			// The form is hidden before the page is opened and closed afterwards, even if starting
			// the page fails.
			Visible = false;
			try
			{
				Shell32.ShellExecute.Start(new ProcessStartInfo("http://downloads.example/proto/downloads.aspx"));
			}
			catch { }
			Close();		
		}

		void ExtractPackage(string tmpFile)
		{
		}

		private void NewUpdateForm_Paint(object sender, PaintEventArgs e)
		{
			// Width-1 and Height-1 keep the right and bottom edges inside the form.
			e.Graphics.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
		}

		private void NewUpdateForm_VisibleChanged(object sender, EventArgs e)
		{
			if (Visible)
			{
				string taskbarPos = WhereIsTaskBar();
				// The taskbar at top puts the form top-right, at left bottom-left, and at right or
				// bottom bottom-right, each 25 px in from the working area. For example, a
				// 1920x1040 working area and a 370x83 form give (1525, 932).
				const int margin = 25;
				switch (taskbarPos)
				{
					case "top":
						Location = new Point(Screen.PrimaryScreen.WorkingArea.Width - (this.Width + margin), Screen.PrimaryScreen.WorkingArea.Y + margin);
						break;
					case "left":
						Location = new Point(Screen.PrimaryScreen.WorkingArea.X + margin, Screen.PrimaryScreen.WorkingArea.Height - (this.Height + margin));
						break;
					case "right":
						Location = new Point(Screen.PrimaryScreen.WorkingArea.Width - (this.Width + margin), Screen.PrimaryScreen.WorkingArea.Height - (this.Height + margin));
						break;
					case "bottom":
						Location = new Point(Screen.PrimaryScreen.WorkingArea.Width - (this.Width + margin), Screen.PrimaryScreen.WorkingArea.Height - (this.Height + margin));
						break;

				}
			}
		}

		private string WhereIsTaskBar()
		{
			// A non-zero working-area Y means space is reserved at the top, and a non-zero X at
			// the left. A narrower working width means the right. Anything else, including no
			// reserved space, counts as bottom.
			Rectangle ScreenRectangle = Screen.PrimaryScreen.Bounds;

			Rectangle WorkingRectangle = Screen.PrimaryScreen.WorkingArea;

			if (WorkingRectangle.Y != 0)
				return "top";
			if (WorkingRectangle.X != 0)
				return "left";

			if (ScreenRectangle.Width - WorkingRectangle.Width != 0)
				return "right";
			return "bottom";
		}

		private void showMoreButton_Click(object sender, EventArgs e)
		{
			showMoreButton.Visible = false;
			newButton.Visible = true;
			fixesButton.Visible = true;
			changesButton.Visible = true;
			textBox1.Visible = true;
			UpdateList(newFeatures);
			AutoSize = false; // an auto-sized form keeps its anchored controls in place when resized (Mono)
			// The expanded size is fixed, and centring moves the form away from its corner.
			Size = new Size(670, 455);
			CenterToScreen();
			Refresh();
		}

		private void newButton_Click(object sender, EventArgs e)
		{
			UpdateList(newFeatures);
		}

		private void UpdateList(string[] list)
		{
			// Joined with CRLF, the line break a multiline TextBox displays.
			textBox1.Text = String.Join("\r\n", list) ;
		}

		private void fixesButton_Click(object sender, EventArgs e)
		{
			UpdateList(fixes);
		}

		private void changesButton_Click(object sender, EventArgs e)
		{
			UpdateList(changes);
		}

		private void closeButton_Click(object sender, EventArgs e)
		{
			Close();
		}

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
			this.newVersionLabel = new System.Windows.Forms.Label();
			this.updateButton = new System.Windows.Forms.Button();
			this.showMoreButton = new System.Windows.Forms.Button();
			this.newButton = new System.Windows.Forms.Button();
			this.fixesButton = new System.Windows.Forms.Button();
			this.changesButton = new System.Windows.Forms.Button();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.closeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// newVersionLabel
			// 
			this.newVersionLabel.AutoSize = true;
			this.newVersionLabel.Location = new System.Drawing.Point(13, 18);
			this.newVersionLabel.Name = "newVersionLabel";
			this.newVersionLabel.Size = new System.Drawing.Size(72, 13);
			this.newVersionLabel.TabIndex = 0;
			this.newVersionLabel.Text = "New version: ";
			// 
			// updateButton
			// 
			this.updateButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.updateButton.Location = new System.Drawing.Point(193, 51);
			this.updateButton.Name = "updateButton";
			this.updateButton.Size = new System.Drawing.Size(165, 23);
			this.updateButton.TabIndex = 2;
			this.updateButton.Text = "Download";
			this.updateButton.UseVisualStyleBackColor = true;
			this.updateButton.Click += new System.EventHandler(this.updateButton_Click);
			// 
			// showMoreButton
			// 
			this.showMoreButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.showMoreButton.Location = new System.Drawing.Point(17, 51);
			this.showMoreButton.Name = "showMoreButton";
			this.showMoreButton.Size = new System.Drawing.Size(163, 23);
			this.showMoreButton.TabIndex = 2;
			this.showMoreButton.Text = "Show me what\'s new";
			this.showMoreButton.UseVisualStyleBackColor = true;
			this.showMoreButton.Click += new System.EventHandler(this.showMoreButton_Click);
			// 
			// newButton
			// 
			this.newButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.newButton.Location = new System.Drawing.Point(15, 51);
			this.newButton.Name = "newButton";
			this.newButton.Size = new System.Drawing.Size(75, 23);
			this.newButton.TabIndex = 3;
			this.newButton.Text = "new";
			this.newButton.UseVisualStyleBackColor = true;
			this.newButton.Visible = false;
			this.newButton.Click += new System.EventHandler(this.newButton_Click);
			// 
			// fixesButton
			// 
			this.fixesButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.fixesButton.Location = new System.Drawing.Point(96, 51);
			this.fixesButton.Name = "fixesButton";
			this.fixesButton.Size = new System.Drawing.Size(75, 23);
			this.fixesButton.TabIndex = 3;
			this.fixesButton.Text = "fixes";
			this.fixesButton.UseVisualStyleBackColor = true;
			this.fixesButton.Visible = false;
			this.fixesButton.Click += new System.EventHandler(this.fixesButton_Click);
			// 
			// changesButton
			// 
			this.changesButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.changesButton.Location = new System.Drawing.Point(177, 51);
			this.changesButton.Name = "changesButton";
			this.changesButton.Size = new System.Drawing.Size(75, 23);
			this.changesButton.TabIndex = 3;
			this.changesButton.Text = "changes";
			this.changesButton.UseVisualStyleBackColor = true;
			this.changesButton.Visible = false;
			this.changesButton.Click += new System.EventHandler(this.changesButton_Click);
			// 
			// textBox1
			// 
			this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox1.Cursor = System.Windows.Forms.Cursors.Arrow;
			this.textBox1.Location = new System.Drawing.Point(16, 40);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBox1.Size = new System.Drawing.Size(342, 5);
			this.textBox1.TabIndex = 4;
			this.textBox1.Visible = false;
			// 
			// closeButton
			// 
			this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.closeButton.Location = new System.Drawing.Point(336, 6);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(27, 23);
			this.closeButton.TabIndex = 5;
			this.closeButton.Text = "x";
			this.closeButton.UseVisualStyleBackColor = true;
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// NewUpdateForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.ClientSize = new System.Drawing.Size(370, 83);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.changesButton);
			this.Controls.Add(this.fixesButton);
			this.Controls.Add(this.newButton);
			this.Controls.Add(this.showMoreButton);
			this.Controls.Add(this.updateButton);
			this.Controls.Add(this.newVersionLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "NewUpdateForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "NewUpdateForm";
			this.TopMost = true;
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.NewUpdateForm_Paint);
			this.VisibleChanged += new System.EventHandler(this.NewUpdateForm_VisibleChanged);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

	}
}
