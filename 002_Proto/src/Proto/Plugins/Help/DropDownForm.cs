/*
 * Shows a borderless list of ShortItem Function strings just under a given text box, and copies
 * whichever entry is selected into that box. The list takes the text box's font and the theme
 * colours. MoveUp and MoveDown step the selection, which raises SelectedIndexChanged and so
 * updates the text. Bind replaces the entries.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Proto.Core;
using System.Windows.Forms;

namespace Proto.Plugins.Help
{
	public class DropDownForm : Form
	{
		ListBox listbox;
		TextBox textBox;

		public DropDownForm(IEnumerable<ShortItem> items, TextBox textBox, Point p)
		{
			Size = new Size(textBox.Width, 100);
			BackColor = Color.Black;
			StartPosition = FormStartPosition.Manual;
			// p is an offset added to the text box position plus its height. For example, p
			// (100,200) and a box at (10,20) with height 22 give (110,242), just below the box.
			this.Location = new Point(p.X + textBox.Location.X, p.Y + textBox.Location.Y + textBox.Height);
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			listbox = new ListBox();
			listbox.Font = textBox.Font;
			listbox.BackColor = GuiManager.Theme.Pens[GuiManager.Theme.ColorNames.background].Color;
			listbox.ForeColor = GuiManager.Theme.Pens[GuiManager.Theme.ColorNames.foreground].Color;
			listbox.BorderStyle = BorderStyle.None;
			Bind(items);
			listbox.Dock = DockStyle.Fill;
			listbox.SelectedIndexChanged += new EventHandler(listbox_SelectedIndexChanged);
			Controls.Add(listbox);
			this.textBox = textBox;
		}

		public void Bind(IEnumerable<ShortItem> items)
		{
			listbox.Items.Clear();
			listbox.Items.AddRange(items.Select(f => f.Function).ToArray());
		}

		void listbox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// clearing the items in Bind takes the selection away
			if (listbox.SelectedItem != null)
				textBox.Text = listbox.SelectedItem.ToString();
		}

		public void MoveDown()
		{
			// With no selection (index -1), MoveDown selects the first item. It stops at the last
			// item, and MoveUp does nothing at index 0 or -1.
			if (listbox.Items.Count > 0)
				if (listbox.SelectedIndex + 1 < listbox.Items.Count)
					listbox.SelectedIndex++;
		}

		public void MoveUp()
		{
			if (listbox.Items.Count > 0)
				if (listbox.SelectedIndex > 0)
					listbox.SelectedIndex--;
		}
	}
}
