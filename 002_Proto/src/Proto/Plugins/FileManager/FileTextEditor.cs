/*
 * A form that opens a text file in a themed RichTextBox, saves it with Ctrl+S and offers a
 * case-insensitive find panel. The path constructor picks read or read-write access from the
 * file's read-only attribute and loads the whole text. The form stays registered in
 * Core.Engine.ProtoForms until it closes. Shortcuts in the editor drive saving, closing, word
 * wrap, select-all and the search panel. Search highlights a match and leaves the caret at its
 * start, so the next or previous search continues from there. Status messages flash by briefly
 * raising the label's luminosity on a timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using Proto.Plugins.FileManager.ContextMenu.Actions;
using Proto.Core.Drawing;
using Proto.Core;

namespace Proto.Plugins.FileManager
{
	public partial class FileTextEditor : ViewFile
	{
		FileInfo nfo;
		List<string> files;
		Color selectionColor;
		Timer flashTimer;

		public FileTextEditor()
		{
			InitializeComponent();
			files = new List<string>();
			this.Font = GuiManager.Theme.Fonts["monospaced"];
			this.selectionColor = ((SolidBrush)GuiManager.Theme.Brushes["highlighted"]).Color; 
			this.textBox1.ForeColor = ((SolidBrush)GuiManager.Theme.Brushes["foreground"]).Color;
			this.textBox1.BackColor = ((SolidBrush)GuiManager.Theme.Brushes["background"]).Color;

			Core.Engine.ProtoForms.Add(this);
			CenterToScreen();
		}

		private void FlashMessage()
		{
			// Stops any earlier flash so that only one timer animates the label.
			if (this.flashTimer != null)
			{
				this.flashTimer.Stop();
				this.flashTimer.Dispose();
				this.flashTimer = null;
			}
			int direction = 1, colorFactor = 0;
			this.flashTimer = new Timer();
			this.flashTimer.Interval = 17;
			this.flashTimer.Tick += (sender, e) =>
				{
					// colorFactor climbs by 10 on each 17 ms tick up to 50, where direction flips to -1,
					// and then falls by 10 back to 0. At 0 the timer stops, but that last tick
					// still applies factor 0, which restores the base colour.
					if (colorFactor >= 0)
						colorFactor += 10 * direction;
					else
						colorFactor -= 5 * direction;

					if (colorFactor >= 50)
						direction *= -1;
					else if (colorFactor <= 0)
					{
						direction = 1;
						colorFactor = 0;
						this.flashTimer.Stop();
						this.flashTimer.Dispose();
					}

					var hsl = new Proto.Core.Drawing.HSLColor(((SolidBrush)GuiManager.Theme.Brushes["infoMessageFg"]).Color);
					// At the peak factor of 50 the luminosity rises by 120.
					hsl.Luminosity += (colorFactor / ((double)100)) * 240;
					statusLabel.ForeColor = hsl;
					this.Invalidate();
				};
			flashTimer.Start();
		}

		public FileTextEditor(string[] paths)
			: this()
		{
			// Only the first path is opened.
			var path = paths[0];
			this.Text = Path.GetFileName(path);
			this.nfo = new FileInfo(path);
			FileAccess access = !nfo.Exists || (nfo.Attributes & FileAttributes.ReadOnly) != FileAttributes.ReadOnly
				? FileAccess.ReadWrite : FileAccess.Read;
			textBox1.ReadOnly = access == FileAccess.Read;
			if (textBox1.ReadOnly)
				statusLabel.Text = "Opened, file readonly";
			else
				statusLabel.Text = "Opened, file writeable";
			// OpenOrCreate creates an empty file if the path does not exist.
			using (var s = File.Open(path, FileMode.OpenOrCreate, access))
			{
				LoadStream(s);
			}
		}

		private void LoadStream(Stream stream)
		{
			using (var sr = new StreamReader(stream))
			{
				textBox1.Text = sr.ReadToEnd();
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			Core.Engine.ProtoForms.Remove(this);
			base.OnClosing(e);
		}

        private void textBox1_KeyDown(object sender, KeyEventArgs e)
		{
			var kd = e.KeyData;
			// Keys are matched by their KeyData text, so modifiers must match exactly: Ctrl+S
			// gives "S, Control", while Ctrl+Shift+S does not match.
			if (kd.ToString() == "S, Control")
				try
				{
					// Writes the whole text back with File.WriteAllText's default encoding.
					// Errors, such as on a read-only file, are shown in the status label instead
					// of thrown.
					File.WriteAllText(nfo.FullName, textBox1.Text);
					statusLabel.Text = "Saved @ " + DateTime.Now.ToString("HH:mm:ss");
					FlashMessage();
				}
				catch (Exception ex)
				{
					statusLabel.Text = String.Format("Error: {0}", ex.Message);
					FlashMessage();
				}
			else if (kd.ToString() == "Q, Control")
				this.Close();
			else if (kd.ToString() == "W, Control")
				this.textBox1.WordWrap = !this.textBox1.WordWrap;
			else if (kd.ToString() == "F, Control")
				ToggleSearch();
			else if (kd.ToString() == "A, Control")
				this.textBox1.SelectAll();
            else if (kd == Keys.Escape)
								this.Close();
		}

		private void ToggleSearch()
		{
			this.searchPanel.Visible = !this.searchPanel.Visible;
			if (searchPanel.Visible)
			{
				this.searchTextBox.Text = "";
				this.searchTextBox.Focus();
			}
			else
			{
				var pos = textBox1.SelectionStart;
				textBox1.SelectAll();
                textBox1.DeselectAll();
				textBox1.SelectionStart = pos;
				textBox1.Focus();
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			Core.Engine.ProtoForms.Remove(this);
			base.OnClosed(e);
		}

		private void nextButton_Click(object sender, EventArgs e)
		{
			SearchNext();
		}

		private void prevButton_Click(object sender, EventArgs e)
		{
			SearchPrev();
		}

		private void searchTextBox_TextChanged(object sender, EventArgs e)
		{
			// Each edit of the pattern restarts the search from the top of the text.
			Search(0, true);
		}

		private void Search(int startPos, bool forward)
		{
			// Every search first paints all text with the normal back colour, which removes the
			// previous highlight.
			this.textBox1.SuspendLayout();
			textBox1.SelectAll();
        	textBox1.SelectionBackColor = textBox1.BackColor;
        	textBox1.DeselectAll();

			if (startPos < textBox1.Text.Length)
			{
				int matchIndex;
				if (forward)
					matchIndex = textBox1.Text.ToLower().IndexOf(this.searchTextBox.Text.ToLower(), startPos);
				else
					matchIndex = textBox1.Text.Remove(startPos, textBox1.Text.Length- startPos).ToLower().LastIndexOf(this.searchTextBox.Text.ToLower());
				if (matchIndex != -1)
				{
					textBox1.Select(matchIndex, this.searchTextBox.Text.Length);
					textBox1.SelectionBackColor = this.selectionColor;
					textBox1.DeselectAll();
					// The caret is left at the match start, which SearchNext and SearchPrev use as
					// their anchor.
					textBox1.SelectionStart = matchIndex;
					textBox1.ScrollToCaret();
				}
			}
			this.textBox1.ResumeLayout();
		}

		private void searchTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyData.ToString() == "F, Control" || e.KeyData == Keys.Escape || e.KeyData == Keys.Return)
				ToggleSearch();
			else if (e.KeyData.ToString() == "F3")
				SearchNext();
			else if (e.KeyData.ToString() == "F3, Shift")
				SearchPrev();
		}

		private void SearchNext()
		{
			// Starts after the current match: with the caret at 10 and a 3-letter pattern, the
			// search begins at 13.
			Search(textBox1.SelectionStart + searchTextBox.Text.Length, true);
		}

		private void SearchPrev()
		{
			Search(textBox1.SelectionStart, false);
		}

		private void textBox1_Enter(object sender, EventArgs e)
		{
			// Moving focus back into the editor closes the search panel.
			if (this.searchPanel.Visible)
				this.ToggleSearch();
		}
	}
}
