/*
 * Shows a borderless picker with three stacked labels, driven only by the keyboard, and reports
 * the choice through SelectedOption and DialogResult. The constructor builds the options array,
 * applies the theme's colors and font, highlights the default entry and centers the form. Up and
 * Down move the highlight within the array's bounds and repaint every label each time. Return
 * closes with OK and Escape with Cancel, so a caller should check DialogResult before it reads
 * SelectedOption.
 */
using System.Drawing;
using System.Windows.Forms;
using Proto.Core;
using Proto.Core.Utilities;
using TagLib;

namespace Proto.Plugins.FileManager.FileViewers
{
    public partial class SelectWallpaperStyle : Form
    {
        /// <summary>
        /// Index into options: 0 is Stretch, 1 Center and 2 Tile, matching their top-to-bottom
        /// placement, so the form opens on Center.
        /// </summary>
        public int SelectedOption = 1;
        private Label[] options;

        public SelectWallpaperStyle()
        {
            InitializeComponent();
            // Must come after InitializeComponent, because the labels are null until it runs.
            options = new Label[] { stretchLabel, centerLabel, tileLabel };
            
            SetUpForm();
            SelectOption();
            CenterToScreen();          
        }

        private void SetUpForm()
        {
            // Relies on the theme's 'background' and 'foreground' entries being solid brushes,
            // since only SolidBrush carries a single Color.
            BackColor = (GuiManager.Theme.Brushes["background"] as SolidBrush).Color;
            ForeColor = (GuiManager.Theme.Brushes["foreground"] as SolidBrush).Color;
            Font      = GuiManager.Theme.Fonts["promptMessage"];
        }
                
        private void SelectOption()
        {
            foreach (Label l in options)
            {
                // Every label is reset first so that exactly one stays highlighted after a move.
                l.BackColor = (GuiManager.Theme.Brushes["background"] as SolidBrush).Color;
            }
            options[SelectedOption].BackColor = (GuiManager.Theme.Brushes["highlighted"] as SolidBrush).Color;
        }

        private void SelectWallpaperStyle_KeyDown(object sender, KeyEventArgs e)
        {
            ProtoKey key = new ProtoKey(e.KeyData);

            if (key.ToString() == "Down")
            {
                if ((SelectedOption + 1) < options.Length)
                {
                    SelectedOption++;
                    SelectOption();
                }
            }
            else if (key.ToString() == "Up")
            {
                if (SelectedOption != 0)
                {
                    SelectedOption--;
                    SelectOption();
                }
            }
            else if (key.ToString() == "Escape")
            {
                DialogResult = DialogResult.Cancel;
                Close();
            }
            else if (key.ToString() == "Return")
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void SelectWallpaperStyle_Paint(object sender, PaintEventArgs e)
        {
            // The form has no border of its own, so this outline in the 'highlighted' color is
            // what frames it.
            ControlPaint.DrawBorder(e.Graphics, DisplayRectangle, (GuiManager.Theme.Brushes["highlighted"] as SolidBrush).Color, ButtonBorderStyle.Solid);
        }
    }
}
