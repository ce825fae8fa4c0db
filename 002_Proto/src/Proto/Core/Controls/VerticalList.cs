using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Proto.Core.Utilities;

namespace Proto.Core.Controls
{
    /// <summary>
    /// A scrolling column of controls within a rectangle; Up/Down/PageUp/PageDown/Home/End move the
    /// selection among the items that the filter leaves visible.
    /// </summary>
    public class VerticalList<T> : ProtoControl where T : ProtoControl
    {
        private readonly List<ListElementWrapper> items = new List<ListElementWrapper>();
        private readonly bool showSelection;
        private readonly bool wrapAround;
        private int selected;
        private int firstShown;

        public Rectangle Bounds { get; set; }

        public List<T> Items
        {
            get { return items.Select(w => (T)w.WrappedObject).ToList(); }
        }

        public List<T> VisibleItems
        {
            get { return items.Where(w => w.Visible).Select(w => (T)w.WrappedObject).ToList(); }
        }

        /// <summary>Index of the selected item in Items, -1 when nothing is visible.</summary>
        public int SelectedIndex
        {
            get
            {
                var visible = items.Where(w => w.Visible).ToList();
                return visible.Count == 0 ? -1 : items.IndexOf(visible[System.Math.Min(selected, visible.Count - 1)]);
            }
        }

        public T SelectedItem
        {
            get { return SelectedIndex < 0 ? null : (T)items[SelectedIndex].WrappedObject; }
        }

        public VerticalList() : this(new Rectangle(25, 35, 850, 165), true, false)
        {
        }

        public VerticalList(Rectangle bounds, bool showSelection, bool wrapAround)
        {
            Bounds = bounds;
            Location = bounds.Location;
            this.showSelection = showSelection;
            this.wrapAround = wrapAround;
        }

        public void Add(T item)
        {
            items.Add(new ListElementWrapper(item) { Visible = true });
        }

        public void Add(int index, T item)
        {
            items.Insert(index, new ListElementWrapper(item) { Visible = true });
        }

        public void RemoveAt(int index)
        {
            if (index < 0 || index >= items.Count)
                return;
            items.RemoveAt(index);
            int count = items.Count(w => w.Visible);
            if (selected >= count)
                selected = System.Math.Max(0, count - 1);
        }

        public void Clear()
        {
            items.Clear();
            selected = firstShown = 0;
        }

        /// <summary>
        /// Keeps the items whose text holds the filter's characters in order, case ignored.
        /// </summary>
        public void ApplyFilter(string filter)
        {
            filter = (filter ?? "").ToLower();
            foreach (var w in items)
            {
                string name = (w.ToString() ?? "").ToLower();
                int i = 0;
                w.Visible = true;
                foreach (char c in filter)
                {
                    if ((i = name.IndexOf(c, i)) == -1)
                    {
                        w.Visible = false;
                        break;
                    }
                    ++i;
                }
            }
            selected = firstShown = 0;
        }

        public override bool ProcessKey(ProtoKey key)
        {
            int count = items.Count(w => w.Visible);
            int page = System.Math.Max(1, Bounds.Height / System.Math.Max(1, RowHeight()));
            switch (key.Key)
            {
                case Keys.Down:
                    selected = selected + 1 < count ? selected + 1 : (wrapAround ? 0 : selected);
                    break;
                case Keys.Up:
                    selected = selected > 0 ? selected - 1 : (wrapAround ? System.Math.Max(0, count - 1) : 0);
                    break;
                case Keys.PageDown:
                    selected = System.Math.Max(0, System.Math.Min(count - 1, selected + page));
                    break;
                case Keys.PageUp:
                    selected = System.Math.Max(0, selected - page);
                    break;
                case Keys.Home:
                    selected = 0;
                    break;
                case Keys.End:
                    selected = System.Math.Max(0, count - 1);
                    break;
                default:
                    return false;
            }
            return true;
        }

        private int RowHeight()
        {
            var first = items.FirstOrDefault(w => w.Visible);
            return first == null ? 15 : first.Height;
        }

        public override int Height
        {
            get { return Bounds.Height; }
        }

        public override int Width
        {
            get { return Bounds.Width; }
        }

        public override void Draw(Graphics g, Point p)
        {
            var visible = items.Where(w => w.Visible).ToList();
            if (selected < firstShown)
                firstShown = selected;

            int y;
            while (true)
            {
                y = 0;
                for (int i = firstShown; i <= selected && i < visible.Count; i++)
                    y += visible[i].Height;
                if (y <= Bounds.Height || firstShown >= selected)
                    break;
                firstShown++;
            }

            y = p.Y;
            for (int i = firstShown; i < visible.Count; i++)
            {
                ProtoControl c = visible[i].WrappedObject;
                if (y + c.Height > p.Y + Bounds.Height && i > firstShown)
                    break;
                c.Focused = showSelection && i == selected;
                c.Draw(g, new Point(p.X, y));
                y += c.Height;
            }
        }
    }
}
