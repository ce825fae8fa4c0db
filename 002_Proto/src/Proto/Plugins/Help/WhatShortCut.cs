/*
 * Small borderless popup for finding a shortcut by typing part of a function's name. The
 * constructor asks the Help module for its shortcut table and themes the controls. Each text
 * change shows the shortcut of the first matching function and, deferred, fills a drop-down of
 * matches. Enter with an exact function name replays that shortcut through Engine.ProcessKey and
 * closes the popup; Escape just closes it.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Proto.Core;
using Proto.Core.Utilities;
using System.Collections.Generic;

namespace Proto.Plugins.Help
{
  public class WhatShortCut : Form
  {
    private IEnumerable<ShortItem> activeList;
    private DropDownForm dropDown;
    private IEnumerable<ShortItem> list;
    private System.Windows.Forms.Label shortCutLabel;
    private System.Windows.Forms.TextBox textBox1;

    public WhatShortCut()
    {
      InitializeComponent();

      var ctrls = new Control[] { this, textBox1, shortCutLabel };

      #region Theme

      textBox1.BorderStyle = BorderStyle.None;
      shortCutLabel.Text = "";

      foreach (var ctrl in ctrls)
      {
        ctrl.BackColor = GuiManager.Theme.Pens[GuiManager.Theme.ColorNames.background].Color;
        ctrl.ForeColor = GuiManager.Theme.Pens[GuiManager.Theme.ColorNames.foreground].Color;
      }
      #endregion Theme

      // The Help module must put a Dictionary, keyed by shortcut with function names as values,
      // into the first parameter before SendMessageToModule returns, since it is read right away.
      var m = new Core.Message("GetAvailableShortcuts");
      Proto.Core.Engine.SendMessageToModule("Help", m);
      var shortcuts = m.Parameters[0] as Dictionary<string, string>;
      // Select is lazy, so each later Where re-reads the dictionary and creates new ShortItem
      // objects.
      list = shortcuts.Select(k => new ShortItem() { Function = k.Value, Shortcut = k.Key });
    }

    private void textBox1_TextChanged(object sender, EventArgs e)
    {
      string txt = textBox1.Text.ToLower();
      // Example: typing "del" matches both "Delete" and "DeleteToRecycleBin" and shows whichever
      // comes first in the dictionary; an empty box matches every entry.
      IEnumerable<ShortItem> matches = list.Where(l => l.Function.ToLower().Contains(txt));
      if (matches.Any())
      {
        ShortItem f = matches.First();
        shortCutLabel.Text = f.Shortcut;
      }
      else
      {
        shortCutLabel.Text = "";
      }
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      shortCutLabel = new System.Windows.Forms.Label();
      textBox1 = new System.Windows.Forms.TextBox();
      this.SuspendLayout();
      // 
      // shortCutLabel
      // 
      this.shortCutLabel.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
      this.shortCutLabel.ForeColor = System.Drawing.Color.White;
      this.shortCutLabel.Location = new System.Drawing.Point(376, 12);
      this.shortCutLabel.Name = "shortCutLabel";
      this.shortCutLabel.Size = new System.Drawing.Size(159, 27);
      this.shortCutLabel.TabIndex = 1;
      this.shortCutLabel.Text = "label1";
      this.shortCutLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // textBox1
      // 
      this.textBox1.BackColor = System.Drawing.Color.Black;
      this.textBox1.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
      this.textBox1.ForeColor = System.Drawing.Color.White;
      this.textBox1.Location = new System.Drawing.Point(13, 12);
      this.textBox1.Name = "textBox1";
      this.textBox1.Size = new System.Drawing.Size(357, 27);
      this.textBox1.TabIndex = 2;
      this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
      this.textBox1.KeyDown += new KeyEventHandler(WhatShortCut_KeyDown);
      this.textBox1.Leave += new EventHandler(WhatShortCut_Leave);
      this.textBox1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox1_KeyPress);
      // 
      // WhatShortCut
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.Black;
      this.ClientSize = new System.Drawing.Size(547, 52);
      this.Controls.Add(textBox1);
      this.Controls.Add(shortCutLabel);
      this.DoubleBuffered = true;
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.Name = "WhatShortCut";
      this.ShowInTaskbar = false;
      this.Text = "WhatShortCut";
      this.Leave += new EventHandler(WhatShortCut_Leave);
      this.KeyDown += new KeyEventHandler(WhatShortCut_KeyDown);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private void ShowAutoComplete()
    {
      if (textBox1.Text.Length > 0)
      {
        string txt = textBox1.Text.ToLower();
        activeList = list.Where(f => f.Function.ToLower().Contains(txt));
        // The drop-down is created once and afterwards only rebound. Focus goes back to the text
        // box so typing continues.
        if (dropDown == null)
        {
          dropDown = new DropDownForm(activeList, textBox1, this.Location);
          dropDown.Show(this);
        }
        else
        {
          dropDown.Bind(activeList);
        }
        textBox1.Focus();
      }
    }

    private void textBox1_KeyPress(object sender, KeyPressEventArgs e)
    {
      // the key's character is in the text only after this event
      BeginInvoke(new MethodInvoker(ShowAutoComplete));
    }

    private void WhatShortCut_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.KeyData == System.Windows.Forms.Keys.Escape)
      {
        this.Close();
        return;
      }
      else if (e.KeyData == System.Windows.Forms.Keys.Down)
      {
        if (dropDown != null) dropDown.MoveDown();
        e.Handled = true;
        return;
      }
      else if (e.KeyData == System.Windows.Forms.Keys.Up)
      {
        if (dropDown != null) dropDown.MoveUp();
        e.Handled = true;
        return;
      }
      else if (e.KeyData == System.Windows.Forms.Keys.Return)
      {
        // Unlike the label's substring match, Enter needs the whole name, ignoring case: "delete"
        // picks "Delete" but not "DeleteToRecycleBin".
        var matches = list.Where(f => f.Function.ToLower() == textBox1.Text.ToLower());
        if (matches.Any())
        {
          ShortItem f = matches.First();
          Engine.ProcessKey(new ProtoKey(f.Shortcut));
          this.Close();
        }

      }
    }

    private void WhatShortCut_Leave(object sender, EventArgs e)
    {
    }
  }
}
