/*
 * Displays a checkbox as a text label and updates its three-way check state from key input.
 * ProcessKey changes the state, and Draw later reads it. Draw picks a bracket marker from the
 * state and a color name from focus and lock, then passes both to the layout's label drawing.
 */
using System.Drawing;
using Proto.Core.Utilities;
using System.Windows.Forms;
using System;

namespace Proto.Core.Controls
{
    public class CheckBoxControl : ProtoControl
    {
        #region Members
        protected CheckState state;
        protected Boolean isLocked;
        #endregion
        #region Properties
        public CheckState State
        {
            get { return this.state; }
            set { this.state = value; }
        }
        public Boolean Locked
        {
            get { return this.isLocked; }
            set { this.isLocked = value; }
        }
        #endregion
        #region Constructors & Destructors
        public CheckBoxControl() : 
            base()
        {
            this.state = CheckState.Unchecked;
            this.Focused = false;
        }
        public CheckBoxControl(Point location, String fontName, String fgColor) :
            base(location, fontName, fgColor)
        {
            this.state = CheckState.Unchecked;
            this.Focused = false;
        }
        /// <summary>
        /// Chains to the parameterless constructor first, so the state is already Unchecked and
        /// Focused is false before the text and lock are set.
        /// </summary>
        public CheckBoxControl(String text, Boolean locked) :
            this()
        {
            this.Text = text;
            this.isLocked = locked;
        }
        public CheckBoxControl(String text, Boolean locked, Point location, String fontName, String fgColor) :
            this(location, fontName, fgColor)
        {
            this.Text = text;
            this.isLocked = locked;
        }
        #endregion
        #region Overrides
        /// <summary>
        /// A locked box returns true for every key, so the key counts as handled while the state
        /// stays the same. Keys other than Back, Delete and Space return false.
        /// </summary>
        public override bool ProcessKey(ProtoKey key)
        {
            if (isLocked)
                return true;

            if (key.Key == Keys.Back || key.Key == Keys.Delete)
            {
                this.state = CheckState.Unchecked;
                return true;
            }
            else if (key.Key == Keys.Space)
            {
                // Any state other than Checked becomes Checked, so an Indeterminate box goes to
                // Checked on the first Space.
                if (this.state == CheckState.Checked)
                    this.state = CheckState.Unchecked;
                else
                    this.state = CheckState.Checked;
                return true;
            }

            // Character didn't fit anywhere, return false
            return false;
        }
        public override void Draw(Graphics g, Point point)
        {
            if (this.Visible == false)
                return;

            // Indeterminate, the only other CheckState value, is drawn as "[*]". Focus wins over
            // lock when choosing the color, and the label is drawn one unit right of and below the
            // given point.
            String txt = this.Text;
            // Add appropriate characters to front
            if (this.state == CheckState.Checked)
                txt = "[x] " + txt;
            else if (this.state == CheckState.Unchecked)
                txt = "[ ] " + txt;
            else
                txt = "[*] " + txt;

            // Get foreground color name (the only name right now)
            String color;

            // Get the foreground name for the color
            if (this.Focused)
                color = "highlighted";
            else if (isLocked)
                color = "selected";
            else
                color = "foreground";

            // Draw the string
            GuiManager.Layout.DrawLabel(g, txt, FontName, color, point.X + 1, point.Y + 1);
        }
        #endregion
    }
}
