/*
 * Lays out two child controls side by side as one list row. Height comes from the first column, or
 * from the second if the first is missing, and width is the sum of both. Drawing passes this row's
 * focus state down before painting each child. The second column either follows the first directly
 * or starts at a fixed X given by SecondColumnPosX.
 */
using System.Drawing;

namespace Proto.Core.Controls
{
    public class TwoColumns : ProtoControl
    {
        private ProtoControl column1;

        public ProtoControl Column1
        {
            get
            {
                return column1;
            }
            // Copying the first column's Tag onto the row lets a caller that holds only the row,
            // such as a list's selected item, read that tag.
            set
            {
                column1 = value;

                if (value != null)
                {
                    Tag = value.Tag;
                }
            }
        }

        public ProtoControl Column2 { get; set; }

        public int SecondColumnPosX { get; set; }

        public override int Height
        {
            get
            {
                if (Column1 != null)
                {
                    return Column1.Height;
                }
                if (Column2 != null)
                {
                    return Column2.Height;
                }
                
                return 0;
            }
        }

        public override int Width
        {
            get
            {
                return (Column1 == null ? 0 : Column1.Width) + 
                       (Column2 == null ? 0 : Column2.Width);
            }
        }

        public TwoColumns()
        {
            // -1 means no fixed position, so Draw places the second column right after the first
            // column's width.
            SecondColumnPosX = -1;
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", Column1, Column2);
        }

        public override void Draw(Graphics g, Point p)
        {
            if (Column1 != null)
            {
                Column1.Focused = Focused;
                Column1.Draw(g, p);
            }

            if (Column2 != null)
            {
                Column2.Focused = Focused;

                // Example: at p=(30,55) with a first column 80 wide, the default puts the second
                // column at (110,55). With SecondColumnPosX=150 it goes to (150,55), ignoring p.X.
                var position = SecondColumnPosX == -1
                                   ? new Point(p.X + (Column1 != null ? Column1.Width : 0), p.Y)
                                   : new Point(SecondColumnPosX, p.Y);

                Column2.Draw(g, position);
            }
        }
    }
}
