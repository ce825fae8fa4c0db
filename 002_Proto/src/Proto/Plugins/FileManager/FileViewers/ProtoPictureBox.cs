/*
 * A Windows Forms control that draws one image at a zoom percentage, lets the user drag it with
 * the left mouse button, and puts a checkerboard behind it so transparent pixels show.
 * imageLocation is the top-left corner of the drawn image in client coordinates, and centring,
 * dragging and painting all use it. Setting Image resets the zoom to 100 and centres the image. A
 * mouse press records the cursor and image positions, and each left-button move shifts the image
 * by how far the cursor has travelled since. OnPaint also shows AdditionalInfo in a translucent
 * box at the bottom-right corner.
 */
using System.Windows.Forms;
using System.Drawing;
using Proto.Core;

namespace Proto.Plugins.FileManager.FileViewers
{
    public class ProtoPictureBox : Control
    {
        private Image transparentBg;
        private TextureBrush transparentBgBrush;
        Image originalImage;
        /// <summary>
        /// Percentage scale; 100 draws the image at its own pixel size.
        /// </summary>
        int zoom = 100;
        Point imageLocation;
        /// <summary>
        /// Image position at the moment the drag started; each move offsets from this, not from the
        /// last move.
        /// </summary>
        Point imageStartingLocation;
        Point startPoint = Point.Empty;

        public int Zoom
        {
            get { return zoom; }
            set
            {
                // Zero or negative values become 1, so the scale always stays positive.
                if (value <= 0)
                    zoom = 1;
                else
                    zoom = value;

                this.Invalidate();
            }
        }

        public string AdditionalInfo { get; set; }

        public Image Image
        {
            get { return originalImage; }
            set
            {
                this.originalImage = value;
                // Resetting the zoom before centring makes the centre be computed for the new
                // image at 100 percent.
                this.Zoom = 100;
                CenterImage();
                this.Invalidate();
            }
        }

        private void CenterImage()
        {
            // Example: for a control 400 wide and an image 200 wide at zoom 50, x = 200 - 200 *
            // 0.5 / 2 = 150.
            if (this.Image != null)
                imageLocation = new Point(
                    (Width / 2) - (int)(Image.Width * (zoom / 100f) / 2),
                    (Height / 2) - (int)(Image.Height * (zoom / 100f) / 2));
            this.Invalidate();
        }

        public ProtoPictureBox()
        {
            this.DoubleBuffered = true;
            CreateTransparentBackgroundImage();
        }

        private void CreateTransparentBackgroundImage()
        {
            // A 20 by 20 tile of four 10 px cells. The inner loop steps by two and the row parity
            // shifts the light cell, so cells (0,0) and (1,1) are WhiteSmoke over a LightGray
            // fill, and the TextureBrush repeats the tile.
            transparentBg = new Bitmap(20, 20);
            using (var g = Graphics.FromImage(transparentBg))
            {
                var cellSize = 10;
                Brush brush = Brushes.WhiteSmoke;
                g.Clear(Color.LightGray);
                for (int y = 0; y < transparentBg.Height / cellSize; y++)
                {
                    for (int x = 0; x < transparentBg.Width / cellSize; x += 2)
                    {
                        g.FillRectangle(brush, (x + (y % 2)) * cellSize, y * cellSize, cellSize, cellSize);
                    }
                }
            }
            this.transparentBgBrush = new TextureBrush(transparentBg);
        }

        public void ZoomImageToRectangle(Size size)
        {
            // If the image already fits, the zoom is left unchanged and the image is only centred;
            // Image must be set.
            if (size.Width >= Image.Width && size.Height >= Image.Height)
            {
                CenterImage();
                return;
            }

            float ws = (float)size.Width / (float)Image.Width;
            float hs = (float)size.Height / (float)Image.Height;

            // The smaller ratio wins so both sides fit. Example: a 600 by 200 image in 300 by 300
            // gives ws 0.5 and hs 1.5, so Zoom becomes 50.
            if (ws < hs)
                Zoom = (int)(ws * 100);
            else
                Zoom = (int)(hs * 100);

            CenterImage();
        }

        protected override void Dispose(bool disposing)
        {
            // The control owns the last Image assigned to it and disposes it along with its brush
            // and tile.
            base.Dispose(disposing);
            if (Image != null)
                Image.Dispose();
            if (this.transparentBgBrush != null)
                this.transparentBgBrush.Dispose();
            if (this.transparentBg != null)
                this.transparentBg.Dispose();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // MousePosition is in screen coordinates. Only differences from this start point are
            // used, so the offset is the same in client space.
            startPoint = MousePosition;
            imageStartingLocation = imageLocation;

        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                this.Cursor = Cursors.Hand;
                if (Image != null)
                {
                    var diff = MousePosition;
                    diff.Offset(-startPoint.X, -startPoint.Y);
                    imageLocation = imageStartingLocation;
                    imageLocation.Offset(diff.X, diff.Y);

                }
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var img = Image;
            // The checkerboard is inset by one pixel on each side so it stays under the image's
            // edges. With no Image only the info box is painted.
            if (img != null)
            {
            e.Graphics.FillRectangle(transparentBgBrush, imageLocation.X + 1, imageLocation.Y + 1,
                                     img.Width * (zoom / 100f) - 2,
                                     img.Height * (zoom / 100f) - 2);
            e.Graphics.DrawImage(img, imageLocation.X, imageLocation.Y, img.Width * (zoom / 100f),
                                 img.Height * (zoom / 100f));
            }

            var font = GuiManager.Theme.Fonts[GuiManager.Theme.FontNames.hint];
            var additionalInfoSize = GuiManager.Layout.MeasureText(AdditionalInfo, font);
            // Padding in pixels around the info text.
            var padding = 5;
            using (var imageNfoBr = new SolidBrush(Color.FromArgb(153, Color.Black)))
            {
                e.Graphics.FillRectangle(imageNfoBr,
                 Width - additionalInfoSize.Width - padding * 2, Height - additionalInfoSize.Height - padding * 2,
                 additionalInfoSize.Width + (2 * padding), additionalInfoSize.Height + (2 * padding));

                var drawImageNfoFormat = new StringFormat();
                drawImageNfoFormat.Alignment = StringAlignment.Far;
                // With Far alignment the x coordinate is the text's right edge, so the text ends 5
                // px inside the control's right side.
                e.Graphics.DrawString(AdditionalInfo, font, Brushes.White,
                Width - padding, Height - additionalInfoSize.Height - padding, drawImageNfoFormat);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            this.Cursor = Cursors.Default;
            base.OnMouseUp(e);
        }
    }
}
