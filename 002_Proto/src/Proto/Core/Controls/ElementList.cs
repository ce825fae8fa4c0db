/*
 * Keeps an ordered list of file-system entries that can be filtered, laid out in fixed-height
 * columns, and navigated with a keyboard highlight plus a separate toggle selection. Filtering
 * only flips each element's Visible flag, and HighlightedElmIndex and the column maths count
 * visible elements only, while the elements list still holds hidden ones. Column layout is derived
 * state: CalculateColumnsWidth fills per-column widths, CalculateMaxVisibleColumns works out how
 * many fit from columnOffset, and ShiftColumnsToFocusedIndex slides that window so the highlight
 * stays on screen. The add, remove, sort and filter methods recalculate the columns, so Draw and
 * the movement methods read current widths.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Proto.Core.Utilities;
using Proto.libs;
using Proto.Properties;

namespace Proto.Core.Controls
{
    public class ElementList
    {
        #region Fields

        /// <summary>
        /// Vertical pixel gap added below each row when drawing; it is also part of the MaxElements
        /// row-count formula, so changing it changes how many rows a column holds.
        /// </summary>
        protected static int rowSpacing;

        /// <summary>
        /// Every element in display order, hidden ones included; a filter only flips Visible and
        /// never removes entries from here.
        /// </summary>
        protected List<ListElement> elements;

        protected Columns columns;

        protected int elementMaxWidth;

        /// <summary>
        /// Explicit toggle selection, kept in the order elements were toggled; it can be empty
        /// while SelectedElements still reports the highlighted element.
        /// </summary>
        protected List<ListElement> selectedElements;

        /// <summary>
        /// Previous selection saved by DeselectAll, ToggleSelectAll and InvertSelection so that
        /// ReselectLast can swap it back in.
        /// </summary>
        protected List<ListElement> lastSelectedElements;

        public ExtColorCollection ExtensionColors;

        /// <summary>
        /// Filter text last passed to ApplyFilter(string), reused by the parameterless ApplyFilter
        /// after adds and sorted inserts.
        /// </summary>
        protected string lastFilter;

        /// <summary>
        /// True when the last filter began with '?', meaning the rest of it was treated as a
        /// regular expression.
        /// </summary>
        private bool regexMode;

        /// <summary>
        /// Passed to DrawProtoListElement for each row; ApplyFilter(string) resets it to false.
        /// </summary>
        private bool truncateNames;

        public object SyncObject;

        /// <summary>
        /// Cached count of elements whose Visible is true; adding and removing adjust it step by
        /// step, and ApplyFilter(string) recounts it from scratch.
        /// </summary>
        private int visibleElementCount;

        public volatile bool UseColors;
        #endregion

        #region Properties

        /// <summary>
        /// When true, Draw shows only a centred "refreshing" label instead of the list.
        /// </summary>
        public bool Refreshing
        {
            get;
            set;
        }

        public int VisibleElementCount
        {
            get
            {
                return this.visibleElementCount;
            }
        }

        public ProtoSortType SortType
        {
            get;
            set;
        }

        public ProtoSortOrder SortOrder
        {
            get;
            set;
        }

        public bool RegexMode
        {
            get
            {
                return this.regexMode;
            }
        }

        public static ProtoFilterType FilterType
        {
            get;
            set;
        }

        public static int MaxWidth
        {
            get
            {
                // Horizontal budget for columns: the main window width less 30 pixels, re-read on
                // each access so a resize takes effect at the next column calculation.
                return GuiManager.GetMainWindowRect().Width - 30;
            }
        }

        /// <summary>
        /// Position of the highlight among visible elements only, so its column is
        /// HighlightedElmIndex / Columns.MaxElements and its row the remainder; e.g. with 8 rows
        /// per column, index 19 sits in column 2, row 3.
        /// </summary>
        public int HighlightedElmIndex
        {
            get;
            private set;
        }

        public int Count
        {
            get
            {
                return this.elements.Count;
            }
        }

        /// <summary>
        /// Because SelectedElements falls back to the highlight, this is true whenever any element
        /// is visible, even with no explicit selection.
        /// </summary>
        public bool HasSelectedElements
        {
            get
            {
                return this.SelectedElements.Count > 0;
            }
        }

        /// <summary>
        /// Returns a new list, so changes to it do not touch the selection; when nothing is
        /// explicitly selected it falls back to a one-item list with the highlighted element, or an
        /// empty list when nothing is visible.
        /// </summary>
        public List<ListElement> SelectedElements
        {
            get
            {
                if (this.selectedElements.Count == 0)
                {
                    List<ListElement> list = new List<ListElement>();
                    if (this.HighlightedElement != null)
                    {
                        list.Add(this.HighlightedElement);
                    }
                    return list;
                }
                return new List<ListElement>(this.selectedElements);
            }
        }

        /// <summary>
        /// Walks elements counting only visible ones until the count reaches HighlightedElmIndex;
        /// if the index is past the end it falls back to the last visible element, and it returns
        /// null only when nothing is visible. E.g. 3 visible and index 5: the loop ends with index
        /// 2, giving the third visible element.
        /// </summary>
        public ListElement HighlightedElement
        {
            get
            {
                int index = -1;
                foreach (ListElement current in this.elements)
                {
                    if (current.Visible && ++index == this.HighlightedElmIndex)
                    {
                        return current;
                    }
                }
                if (index == -1)
                {
                    return null;
                }
                return this.VisibleElements[index];
            }
        }

        /// <summary>
        /// Builds a new filtered list on every access, so loops that index it repeatedly rebuild it
        /// each time.
        /// </summary>
        public List<ListElement> VisibleElements
        {
            get
            {
                return this.elements.FindAll((ListElement e) => e.Visible);
            }
        }

        /// <summary>
        /// Returns the live list, hidden elements included; changes made through it bypass the
        /// visible count and the column layout.
        /// </summary>
        public virtual List<ListElement> Elements
        {
            get
            {
                return this.elements;
            }
        }
        #endregion

        static ElementList()
        {
            rowSpacing = 5;
        }

        /// <summary>
        /// Starts with an empty list, the highlight at 0, no filter text and ascending file-name
        /// sorting.
        /// </summary>
        public ElementList()
        {
            this.truncateNames = false;
            this.SyncObject = new object();
            this.columns = new Columns();
            this.elements = new List<ListElement>();
            this.selectedElements = new List<ListElement>();
            this.lastSelectedElements = new List<ListElement>();
            this.HighlightedElmIndex = 0;
            this.lastFilter = "";
            this.UseColors = false;
            this.SortOrder = ProtoSortOrder.Ascending;
            this.SortType = ProtoSortType.FileName;
        }

        public ElementList(int elementMaxWidth)
            : this()
        {
            this.elementMaxWidth = elementMaxWidth;
        }

        /// <summary>
        /// Appends without sorting and counts the element toward VisibleElementCount without
        /// reading its Visible flag; the -1 check restores a highlight after removals have driven
        /// it below zero.
        /// </summary>
        public virtual void AddElement(ListElement l)
        {
            this.elements.Add(l);
            this.visibleElementCount++;
            this.RecalculateColumns();
            if (this.VisibleElementCount > 0 && this.HighlightedElmIndex == -1)
            {
                this.HighlightedElmIndex = 0;
            }
        }

        /// <summary>
        /// BinarySearch returns the match index i when an equal element exists, which ~ turns
        /// negative and the inner ~ turns back, so the equal element at i is removed and l takes
        /// its place; otherwise it returns the complement of the insertion point, which ~ turns
        /// into that position. E.g. keys [a, c, e] and l = d: BinarySearch gives -3, index becomes
        /// 2, and d is inserted before e.
        /// </summary>
        public virtual void AddElementSorted(ListElement l)
        {
            int index = ~this.elements.BinarySearch(l, new ElementListComparator(this));
            if (index < 0)
            {
                index = ~index;
                if (this.elements.Count > index)
                {
                    this.elements.RemoveAt(index);
                }
            }
            this.elements.Insert(index, l);
            // The highlight moves one place on when the insert lands at or before it, then is
            // clamped to the visible range; the visible count is not raised here because
            // ApplyFilter below recounts it.
            if (this.HighlightedElmIndex >= index && this.HighlightedElmIndex < this.VisibleElementCount)
            {
                this.HighlightedElmIndex++;
            }
            if (this.VisibleElementCount > 0 && this.HighlightedElmIndex == -1)
            {
                this.HighlightedElmIndex = 0;
            }
            else if (this.HighlightedElmIndex >= this.VisibleElementCount && this.VisibleElementCount > 0)
            {
                this.HighlightedElmIndex = this.VisibleElementCount - 1;
            }
            this.RecalculateColumns();
            // Reapplies the last filter so the new element's Visible flag and the visible count
            // are recomputed, while the parameterless overload keeps the highlight and column
            // offset.
            this.ApplyFilter();
        }

        /// <summary>
        /// Empties the elements, both selections and the column layout, and puts the highlight back
        /// at 0; the filter text and sort settings are kept.
        /// </summary>
        public virtual void Clear()
        {
            this.elements.Clear();
            this.lastSelectedElements.Clear();
            this.selectedElements.Clear();
            this.columns.Clear();
            this.HighlightedElmIndex = 0;
            this.visibleElementCount = 0;
        }

        /// <summary>
        /// Returns true when the key was consumed, so the caller can pass other keys on; plain
        /// arrows move the highlight by a row or a whole column, and with Shift they also toggle
        /// selection over the elements passed.
        /// </summary>
        public virtual bool ProcessKey(ProtoKey key)
        {
            switch (key.Key)
            {
                case Keys.Left:
                    {
                        if (key.Shift)
                        {
                            this.MoveLeftAndSelect();
                        }
                        else
                        {
                            this.MoveToPrevColumn();
                        }
                        return true;
                    }
                case Keys.Up:
                    {
                        if (key.Shift)
                        {
                            this.MoveUpAndSelect();
                        }
                        else
                        {
                            this.MoveToPrevElm();
                        }
                        return true;
                    }
                case Keys.Right:
                    {
                        if (key.Shift)
                        {
                            this.MoveRightAndSelect();
                        }
                        else
                        {
                            this.MoveToNextColumn();
                        }
                        return true;
                    }
                case Keys.Down:
                    {
                        if (key.Shift)
                        {
                            this.MoveDownAndSelect();
                        }
                        else
                        {
                            this.MoveToNextElm();
                        }
                        return true;
                    }

                case Keys.End:
                    if (this.VisibleElementCount > 0)
                    {
                        if (key.Shift)
                        {
                            // Shift+End toggles every visible element from the highlight to the
                            // end, then moves the highlight there; already selected ones in that
                            // range become deselected.
                            foreach (ListElement e in VisibleElements.Skip(this.HighlightedElmIndex))
                            {
                                this.ToggleSelectElement(e);
                            }
                        }
                        this.HighlightElement(this.VisibleElementCount - 1);
                    }
                    return true;
                case Keys.Home:
                    if (this.VisibleElementCount >= 0)
                    {
                        if (key.Shift)
                        {
                            // Shift+Home toggles the visible elements from the first up to and
                            // including the highlighted one before jumping to index 0.
                            foreach (ListElement e in VisibleElements.Take(this.HighlightedElmIndex + 1))
                            {
                                this.ToggleSelectElement(e);
                            }
                        }
                        this.HighlightElement(0);
                    }
                    return true;
                case Keys.Space:
                    this.ToggleSelectCurrentElement();
                    return true;
                default:
                    // Ctrl+Shift+A swaps in the previous selection, Ctrl+A selects all visible or
                    // clears when all are selected, Shift+A clears; a bare A returns false so
                    // other handlers can receive it.
                    if (key.Key == Keys.A)
                    {
                        if (key.Ctrl)
                        {
                            if (key.Shift)
                            {
                                this.ReselectLast();
                            }
                            else
                            {
                                this.ToggleSelectAll();
                            }
                        }
                        else if (key.Shift)
                        {
                            this.DeselectAll();
                        }
                        else
                        {
                            return false;
                        }
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// A negative delta moves down one row and a positive one up; holding Shift also toggles
        /// the element being left before moving.
        /// </summary>
        public virtual bool MouseWheelMove(int delta)
        {
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                if (delta < 0)
                {
                    this.MoveDownAndSelect();
                }
                else
                {
                    this.MoveUpAndSelect();
                }
                return true;
            }
            else
            {
                if (delta < 0)
                {
                    this.MoveToNextElm();
                }
                else
                {
                    this.MoveToPrevElm();
                }
                return true;
            }
        }

        /// <summary>
        /// Only the left button is handled, and it toggles the currently highlighted element.
        /// </summary>
        public virtual bool MouseDown(MouseButtons mouseButtons, int x, int y, int clicks)
        {
            if (mouseButtons == MouseButtons.Left)
            {
                this.ToggleSelectCurrentElement();
                return true;
            }
            return false;
        }

        public virtual bool MouseDobuleClick(MouseButtons mouseButtons, int x, int y, int clicks)
        {
            return false;
        }

        /// <summary>
        /// Toggles the element being left, then moves, so repeated calls select a run of rows while
        /// the finally highlighted one stays untoggled.
        /// </summary>
        public virtual void MoveUpAndSelect()
        {
            this.ToggleSelectCurrentElement();
            this.MoveToPrevElm();
        }

        public virtual void MoveDownAndSelect()
        {
            this.ToggleSelectCurrentElement();
            this.MoveToNextElm();
        }

        /// <summary>
        /// Toggles every visible element between the old and new highlight, old included and new
        /// excluded; e.g. with 8 rows per column, moving left from 10 lands on 2 and toggles
        /// indices 10 down to 3. Nothing is toggled when the highlight did not move.
        /// </summary>
        public virtual void MoveLeftAndSelect()
        {
            int oldIndex = this.HighlightedElmIndex;
            this.MoveToPrevColumn();
            int newIndex = this.HighlightedElmIndex;
            if (oldIndex > newIndex)
            {
                for (int i = oldIndex; i > newIndex; i--)
                {
                    this.ToggleSelectElement(this.VisibleElements[i]);
                }
            }
        }

        /// <summary>
        /// Mirror of MoveLeftAndSelect: toggles from the old index up to, but not including, the
        /// new one; e.g. moving from 2 to 10 toggles 2 through 9.
        /// </summary>
        public virtual void MoveRightAndSelect()
        {
            int oldIndex = this.HighlightedElmIndex;
            this.MoveToNextColumn();
            int newIndex = this.HighlightedElmIndex;
            if (oldIndex < newIndex)
            {
                for (int i = oldIndex; i < newIndex; i++)
                {
                    this.ToggleSelectElement(this.VisibleElements[i]);
                }
            }
        }

        /// <summary>
        /// at is a position in the full elements list; out-of-range values, including the -1
        /// IndexOf gives for an absent element, return false. The element also leaves both
        /// selection lists, so neither keeps a reference to it.
        /// </summary>
        protected virtual bool Remove(int at)
        {
            if (at < this.elements.Count && at > -1)
            {
                ListElement listElement = this.elements[at];
                this.lastSelectedElements.Remove(listElement);
                if (listElement.Visible)
                {
                    this.visibleElementCount--;
                }
                if (this.elements.Remove(listElement))
                {
                    this.selectedElements.Remove(listElement);
                    if (listElement.Visible)
                    {
                        // The highlight steps back one when it would now point past the last
                        // visible element or when the removed entry came before it; column widths
                        // are recomputed only for a visible removal, since hidden elements never
                        // contribute to them.
                        if (this.HighlightedElmIndex >= this.VisibleElementCount || at < this.HighlightedElmIndex)
                        {
                            this.HighlightedElmIndex--;
                        }
                        this.RecalculateColumns();
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Null returns false; otherwise the element is located with IndexOf and removed by
        /// position.
        /// </summary>
        public virtual bool Remove(ListElement listElement)
        {
            if (listElement == null)
            {
                return false;
            }
            int at = this.elements.IndexOf(listElement);
            return this.Remove(at);
        }

        /// <summary>
        /// Tries three matches in order and highlights the first found: an exact case-insensitive
        /// name, then the first visible name starting with the text, then the first visible name
        /// containing it. The prefix test lowercases the name and strips its diacritics, while the
        /// containment test uses the lowercased name as is. E.g. names ["Readme", "Menu"] and text
        /// "me": "Readme" fails the prefix test, "menu" passes it, so Menu is highlighted although
        /// Readme comes first.
        /// </summary>
        public virtual bool HighlightElement(string name)
        {
            bool found = this.HighlightElementExactly(name, true);
            // An empty name skips the partial search, so after a failed exact match the highlight
            // stays where it was.
            if (!found && name.Length > 0)
            {
                name = name.ToLower();
                int index = 0;
                int firstContaining = -1;
                foreach (ListElement current in VisibleElements)
                {
                    if (Diacritics.RemoveDiacritics(current.Name.ToLower()).StartsWith(name))
                    {
                        this.HighlightedElmIndex = index;
                        this.ShiftColumnsToFocusedIndex();
                        return true;
                    }
                    if (firstContaining == -1 && current.Name.ToLower().Contains(name))
                    {
                        firstContaining = index;
                    }
                    index++;
                }
                if (firstContaining != -1)
                {
                    this.HighlightedElmIndex = firstContaining;
                    this.ShiftColumnsToFocusedIndex();
                    return true;
                }
            }
            return found;
        }

        /// <summary>
        /// Compares against visible elements only and returns false without moving the highlight
        /// when nothing matches.
        /// </summary>
        public virtual bool HighlightElementExactly(string name, bool ignoreCase)
        {
            if (ignoreCase)
            {
                name = name.ToLower();
            }
            int index = this.VisibleElements.FindIndex((ListElement e) => (ignoreCase ? e.Name.ToLower() : e.Name) == name);
            if (index != -1)
            {
                this.HighlightedElmIndex = index;
                this.ShiftColumnsToFocusedIndex();
            }
            return index != -1;
        }

        /// <summary>
        /// Out-of-range indexes are ignored but still report true, so the result cannot show a
        /// miss.
        /// </summary>
        public virtual bool HighlightElement(int index)
        {
            if (index >= 0 && index < this.VisibleElements.Count)
            {
                this.HighlightedElmIndex = index;
                this.ShiftColumnsToFocusedIndex();
            }
            return true;
        }

        /// <summary>
        /// Lazily yields the visible elements grouped into columns of MaxElements, starting at
        /// columnOffset and stopping after columnOffset + visibleColumns columns. E.g. 8 rows,
        /// offset 1, 2 visible columns: the first 8 visible elements are counted but skipped, the
        /// next 16 come out as two lists, and the loop breaks when the column counter reaches 3. A
        /// trailing partial column is yielded at the end.
        /// </summary>
        public virtual IEnumerable<List<ListElement>> GetColumns()
        {
            List<ListElement> column = new List<ListElement>();
            int counter = 0;
            int currentColumn = 0;
            foreach (ListElement l in this.elements)
            {
                if (l.Visible)
                {
                    if (currentColumn >= this.columns.columnOffset)
                    {
                        column.Add(l);
                        if (column.Count == Columns.MaxElements)
                        {
                            yield return column;
                            column = new List<ListElement>();
                        }
                    }
                    counter++;
                    if (counter == Columns.MaxElements)
                    {
                        counter = 0;
                        currentColumn++;
                        if (currentColumn == this.columns.columnOffset + this.columns.visibleColumns)
                        {
                            break;
                        }
                    }
                }
            }
            if (column.Count > 0)
            {
                yield return column;
            }
        }

        /// <summary>
        /// Case-sensitive substring search over all elements, hidden ones included; returns null
        /// when none matches.
        /// </summary>
        public virtual ListElement FindNameLike(string name)
        {
            return this.elements.FirstOrDefault((ListElement l) => l.Name.Contains(name));
        }

        public virtual ListElement FindByName(string name)
        {
            return this.FindByName(name, 0);
        }

        /// <summary>
        /// start skips positions in the full elements list, so a search can resume after an earlier
        /// hit; the name comparison is case-sensitive and null is returned when nothing matches.
        /// </summary>
        public virtual ListElement FindByName(string name, int start)
        {
            return this.elements.Skip(start).FirstOrDefault((ListElement l) => l.Name == name);
        }

        public virtual ListElement FindByPath(string path)
        {
            return this.FindByPath(path, 0);
        }

        /// <summary>
        /// Same scan as FindByName, but whole paths are compared case-insensitively after
        /// lowercasing both sides.
        /// </summary>
        public virtual ListElement FindByPath(string path, int start)
        {
            path = path.ToLower();
            return this.elements.Skip(start).FirstOrDefault((ListElement l) => l.Path.ToLower() == path);
        }

        /// <summary>
        /// at indexes all elements, not just visible ones, and the list indexer throws
        /// ArgumentOutOfRangeException outside 0..Count-1.
        /// </summary>
        public virtual ListElement GetElementAt(int at)
        {
            return this.elements[at];
        }

        /// <summary>
        /// Unlike SelectedElements, returns only the explicit selection, with no fallback to the
        /// highlight.
        /// </summary>
        public virtual List<ListElement> GetSelectedElements()
        {
            return new List<ListElement>(this.selectedElements);
        }

        /// <summary>
        /// ApplyFilter(string) resets the view and re-highlights by filter text, so this saves and
        /// restores the highlight index and column offset around it; after elements are added the
        /// user's position does not jump.
        /// </summary>
        protected virtual void ApplyFilter()
        {
            int highlightedElmIndex = this.HighlightedElmIndex;
            int columnOffset = this.columns.columnOffset;
            this.ApplyFilter(this.lastFilter);
            this.HighlightedElmIndex = highlightedElmIndex;
            this.columns.columnOffset = columnOffset;
        }

        /// <summary>
        /// Deals the visible elements into columns of MaxElements in list order and records each
        /// column's widest element; e.g. with 3 rows per column and widths 40, 90, 60, 70, the
        /// result is [90, 70].
        /// </summary>
        protected virtual void CalculateColumnsWidth()
        {
            this.columns.maxWidths.Clear();
            int column = 0;
            int row = 0;
            foreach (ListElement current in this.elements)
            {
                if (current.Visible)
                {
                    // A new column starts only when the next visible element arrives, so no empty
                    // trailing column is added.
                    if (row == Columns.MaxElements)
                    {
                        column++;
                        row = 0;
                    }
                    if (this.columns.maxWidths.Count <= column)
                    {
                        this.columns.maxWidths.Add(0);
                    }
                    int width = current.Width;
                    if (width > this.columns.maxWidths[column])
                    {
                        this.columns.maxWidths[column] = width;
                    }
                    row++;
                }
            }
        }

        /// <summary>
        /// visibleColumns is not recomputed here; ApplyFilter(string) does so after calling this.
        /// </summary>
        public virtual void ResetView()
        {
            this.HighlightedElmIndex = 0;
            this.columns.columnOffset = 0;
        }

        /// <summary>
        /// Widths are filled first because the visible-column count reads maxWidths.
        /// </summary>
        public virtual void RecalculateColumns()
        {
            this.CalculateColumnsWidth();
            this.CalculateMaxVisibleColumns();
        }

        /// <summary>
        /// A leading '?' switches to regex mode with the rest of the text, matched
        /// case-insensitively anywhere in the name, so "?^a" shows names starting with a or A; a
        /// pattern that fails to compile leaves regex null and every element visible. Other text
        /// goes through HasLetters against the name with diacritics removed. Afterwards the view is
        /// reset, the layout rebuilt and the highlight moved to a name matching the raw filter
        /// text.
        /// </summary>
        public virtual void ApplyFilter(string str)
        {
            this.lastFilter = str;
            this.ResetView();
            this.truncateNames = false;
            Regex regex = null;
            if (str.Length > 0 && str[0] == '?')
            {
                this.regexMode = true;
                try
                {
                    string pattern = str.Substring(1);
                    regex = new Regex(pattern, RegexOptions.IgnoreCase);
                }
                catch
                {
                }
            }
            else
            {
                this.regexMode = false;
            }
            // Visibility is recomputed for every element, so the count starts from zero rather
            // than being adjusted.
            this.visibleElementCount = 0;
            foreach (ListElement current in this.elements)
            {
                if (this.regexMode)
                {
                    if (regex != null)
                    {
                        current.Visible = regex.IsMatch(current.Name);
                    }
                    else
                    {
                        current.Visible = true;
                    }
                }
                else
                {
                    current.Visible = this.HasLetters(Diacritics.RemoveDiacritics(current.Name), str);
                }
                if (current.Visible)
                {
                    this.visibleElementCount++;
                }
            }
            this.CalculateColumnsWidth();
            this.CalculateMaxVisibleColumns();
            // If no name matches the filter text, the highlight stays at 0 as set by ResetView.
            this.HighlightElement(str);
        }

        /// <summary>
        /// Keeps the numeric highlight position, not the element, so after sorting the highlight
        /// may land on a different entry; e.g. index 2 points at whichever visible element is third
        /// in the new order.
        /// </summary>
        public virtual void Sort()
        {
            int highlightedElmIndex = this.HighlightedElmIndex;
            this.elements.Sort(new ElementListComparator(this));
            this.CalculateColumnsWidth();
            this.CalculateMaxVisibleColumns();
            this.HighlightElement(highlightedElmIndex);
        }

        /// <summary>
        /// Counts columns from columnOffset while the running width plus the next column stays
        /// below MaxWidth, adding ColumnSpacing after each accepted column. E.g. MaxWidth 770 and
        /// widths of 300: 0 + 300 fits (running 310), 310 + 300 fits (620), 620 + 300 = 920 does
        /// not, so 2 columns are visible.
        /// </summary>
        protected virtual void CalculateMaxVisibleColumns()
        {
            int width = 0;
            this.columns.visibleColumns = 0;
            for (int i = this.columns.columnOffset; i < this.columns.Count; i++)
            {
                if (width + this.columns.maxWidths[i] >= ElementList.MaxWidth)
                {
                    break;
                }
                this.columns.visibleColumns++;
                width += this.columns.maxWidths[i] + Columns.ColumnSpacing;
            }
        }

        /// <summary>
        /// Wraps from the last visible element to the first.
        /// </summary>
        public virtual void MoveToNextElm()
        {
            this.HighlightedElmIndex++;
            if (this.HighlightedElmIndex >= this.VisibleElementCount)
            {
                this.HighlightedElmIndex = 0;
            }
            this.ShiftColumnsToFocusedIndex();
        }

        /// <summary>
        /// Wrapping below 0 first goes to elements.Count - 1, which counts hidden elements too, so
        /// the second check clamps it to the last visible index; e.g. 10 elements with 4 visible: 0
        /// goes to 9, then to 3.
        /// </summary>
        public virtual void MoveToPrevElm()
        {
            this.HighlightedElmIndex--;
            if (this.HighlightedElmIndex < 0)
            {
                this.HighlightedElmIndex = this.elements.Count - 1;
            }
            if (this.HighlightedElmIndex >= this.VisibleElementCount)
            {
                this.HighlightedElmIndex = this.VisibleElementCount - 1;
            }
            this.ShiftColumnsToFocusedIndex();
        }

        /// <summary>
        /// Jumps a full column forward when that index exists, otherwise to the last visible
        /// element; e.g. 8 rows and 20 visible: 5 goes to 13, but 15 goes to 19.
        /// </summary>
        public virtual void MoveToNextColumn()
        {
            if (this.HighlightedElmIndex + ElementList.Columns.MaxElements < this.VisibleElementCount)
            {
                this.HighlightedElmIndex += ElementList.Columns.MaxElements;
            }
            else if (this.HighlightedElmIndex < this.VisibleElementCount)
            {
                this.HighlightedElmIndex = this.VisibleElementCount - 1;
            }
            this.ShiftColumnsToFocusedIndex();
        }

        /// <summary>
        /// Jumps a full column back, or to 0 when already in the first column; e.g. with 8 rows, 13
        /// goes to 5 and 5 goes to 0.
        /// </summary>
        public virtual void MoveToPrevColumn()
        {
            if (this.HighlightedElmIndex >= ElementList.Columns.MaxElements)
            {
                this.HighlightedElmIndex -= ElementList.Columns.MaxElements;
            }
            else if (this.HighlightedElmIndex < ElementList.Columns.MaxElements)
            {
                this.HighlightedElmIndex = 0;
            }
            this.ShiftColumnsToFocusedIndex();
        }

        /// <summary>
        /// Slides the column window one step at a time until the highlighted column lies within
        /// columnOffset..columnOffset + visibleColumns - 1, recomputing visibleColumns after each
        /// step because columns differ in width. The forward shift is skipped when no column fits
        /// at all.
        /// </summary>
        public virtual void ShiftColumnsToFocusedIndex()
        {
            int column = this.HighlightedElmIndex / ElementList.Columns.MaxElements;
            if (this.columns.columnOffset + this.columns.visibleColumns <= column && this.columns.visibleColumns != 0)
            {
                while (this.columns.columnOffset + this.columns.visibleColumns <= column)
                {
                    this.columns.columnOffset++;
                    this.CalculateMaxVisibleColumns();
                }
            }
            else if (this.columns.columnOffset > column)
            {
                while (this.columns.columnOffset > column)
                {
                    this.columns.columnOffset--;
                    this.CalculateMaxVisibleColumns();
                }
            }
        }

        /// <summary>
        /// s and the filter are both lowercased; an empty filter matches in all three modes, and an
        /// unrecognised FilterType shows everything.
        /// </summary>
        private bool HasLetters(string s, string filter)
        {
            s = s.ToLower();
            int index;
            switch (ElementList.FilterType)
            {
                case ProtoFilterType.MatchFirst:
                    return s.StartsWith(filter.ToLower());
                case ProtoFilterType.MatchAny:
                    return s.Contains(filter.ToLower());
                case ProtoFilterType.MatchAll:
                    // MatchAll needs the filter's characters in order but not adjacent: "ac"
                    // matches "abc" (a at 0, search resumes at 1, c at 2), while "ca" does not, as
                    // a is then searched from position 3.
                    index = 0;
                    foreach (char c in filter.ToLower())
                    {
                        if ((index = s.IndexOf(c, index)) == -1)
                        {
                            return false;
                        }
                        index++;
                    }
                    return true;
            }
            return true;
        }

        /// <summary>
        /// The first drawn column starts 20 px from the left and 39 px from the top; rows stack
        /// downward by element height plus rowSpacing.
        /// </summary>
        public virtual void Draw(Graphics g)
        {
            if (this.Refreshing)
            {
                GuiManager.Layout.DrawLabel(g, "refreshing", GuiManager.Theme.FontNames.file, GuiManager.Theme.ColorNames.selected, GuiManager.MainWindow.Width / 2, GuiManager.MainWindow.Height / 2, TextAlign.Center);
                return;
            }
            int x = 20;
            int top = 39;
            int y = top;
            int column = this.columns.columnOffset;
            foreach (List<ListElement> current in this.GetColumns())
            {
                int row = 0;
                foreach (ListElement element in current)
                {
                    // Row r of column c is highlighted when c * MaxElements + r equals
                    // HighlightedElmIndex; column starts at columnOffset, so c counts from the
                    // first column of the whole list, not the first on screen.
                    GuiManager.Layout.DrawProtoListElement(g, this, element, this.selectedElements.Contains(element), column * ElementList.Columns.MaxElements + row == this.HighlightedElmIndex, x, y, this.truncateNames);
                    y += rowSpacing + element.Height;
                    row++;
                }
                y = top;
                // x moves on only after a full column; a partial column can only be the last one
                // drawn, so nothing follows it.
                if (row == ElementList.Columns.MaxElements && this.columns.Count > column)
                {
                    x += Columns.ColumnSpacing + this.columns.maxWidths[column];
                }
                column++;
            }


            Bitmap upArrow = Resources.newArrow;
            // After the loop, column is one past the last drawn column; more remain when the total
            // column count, visible count divided by MaxElements rounded up, exceeds it. E.g. 20
            // visible and 8 rows give 3 columns; if drawing stopped after column 1, column is 2
            // and the arrow shows.
            bool moreAfter = Math.Ceiling((double)this.VisibleElementCount / ElementList.Columns.MaxElements) > column;
            bool moreBefore = this.columns.columnOffset > 0;
            int dist = 14;
            double arrowOffset = upArrow.Width * 0.83;
            if (moreAfter)
            {
                g.DrawImageUnscaled(upArrow, (int)(GuiManager.MainWindow.Width - arrowOffset), dist);
            }
            if (moreBefore)
            {
                // The same arrow image is drawn pointing the other way by rotating 180° about the
                // window centre, which maps the bottom-right position to the top-left at the same
                // height as the other arrow; the transform is reset afterwards so later drawing on
                // g is not rotated.
                Matrix transform = new Matrix();
                transform.Translate(GuiManager.MainWindow.Width / 2, GuiManager.MainWindow.Height / 2);
                transform.Rotate(180f);
                transform.Translate(-GuiManager.MainWindow.Width / 2, -GuiManager.MainWindow.Height / 2);
                g.Transform = transform;
                g.DrawImageUnscaled(upArrow, (int)(GuiManager.MainWindow.Width - arrowOffset), GuiManager.MainWindow.Height - dist - upArrow.Height);
                g.Transform = new Matrix();
            }
        }

        /// <summary>
        /// A selected element is removed and any other added; null returns false.
        /// </summary>
        public virtual bool ToggleSelectElement(ListElement l)
        {
            if (l != null)
            {
                if (this.selectedElements.IndexOf(l) != -1)
                {
                    this.selectedElements.Remove(l);
                }
                else
                {
                    this.selectedElements.Add(l);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// index refers to the full elements list, hidden entries included; out-of-range values
        /// throw from the list indexer.
        /// </summary>
        public virtual bool ToggleSelectElement(int index)
        {
            ListElement listElement = this.elements[index];
            if (listElement != null)
            {
                if (this.selectedElements.IndexOf(listElement) != -1)
                {
                    this.selectedElements.Remove(listElement);
                }
                else
                {
                    this.selectedElements.Add(listElement);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Toggles the first element whose name matches exactly and case-sensitively; returns false
        /// when none does.
        /// </summary>
        public virtual bool ToggleSelectElement(string name)
        {
            ListElement listElement = this.FindByName(name);
            if (listElement != null)
            {
                if (this.selectedElements.IndexOf(listElement) != -1)
                {
                    this.selectedElements.Remove(listElement);
                }
                else
                {
                    this.selectedElements.Add(listElement);
                }
                return true;
            }
            return false;
        }

        public virtual bool ToggleSelectCurrentElement()
        {
            return this.ToggleSelectElement(this.HighlightedElement);
        }

        public virtual void DeselectAll()
        {
            this.lastSelectedElements.Clear();
            this.lastSelectedElements.AddRange(this.selectedElements);
            this.selectedElements.Clear();
        }

        public virtual bool IsSelected(ListElement l)
        {
            return this.selectedElements.Contains(l);
        }

        /// <summary>
        /// Saves the current selection for ReselectLast, then selects every visible element unless
        /// the selection size already equals the visible count, in which case it stays empty; e.g.
        /// 3 of 5 selected gives all 5, 5 of 5 gives none.
        /// </summary>
        public virtual void ToggleSelectAll()
        {
            int count = this.selectedElements.Count;
            this.lastSelectedElements.Clear();
            this.lastSelectedElements.AddRange(this.selectedElements);
            this.selectedElements.Clear();
            if (count != VisibleElementCount)
            {
                foreach (ListElement current in this.elements)
                {
                    if (current.Visible)
                    {
                        this.selectedElements.Add(current);
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Saves the old selection, then selects the visible elements that were not selected;
        /// previously selected ones and hidden ones end up deselected.
        /// </summary>
        public virtual void InvertSelection()
        {
            this.lastSelectedElements.Clear();
            this.lastSelectedElements.AddRange(this.selectedElements);
            List<ListElement> list = new List<ListElement>();
            foreach (ListElement current in this.elements)
            {
                if (current.Visible && !this.selectedElements.Contains(current))
                {
                    list.Add(current);
                }
            }
            this.selectedElements.Clear();
            this.selectedElements.AddRange(list);
        }

        /// <summary>
        /// Swaps the current and saved selections through a temporary list, so calling it twice
        /// restores the original.
        /// </summary>
        public virtual void ReselectLast()
        {
            List<ListElement> list = new List<ListElement>();
            list.AddRange(this.selectedElements);
            this.selectedElements.Clear();
            this.selectedElements.AddRange(this.lastSelectedElements);
            this.lastSelectedElements.Clear();
            this.lastSelectedElements.AddRange(list);
        }

        /// <summary>
        /// Appends the other list's element objects and adopts its visible count, with no sorting
        /// or refiltering; both lists then hold the same objects.
        /// </summary>
        public virtual void AddRange(ElementList list)
        {
            this.elements.AddRange(list.elements);
            this.visibleElementCount += list.VisibleElementCount;
            if (this.VisibleElementCount > 0 && this.HighlightedElmIndex == -1)
            {
                this.HighlightedElmIndex = 0;
            }
            this.RecalculateColumns();
        }

        /// <summary>
        /// Unlike the ElementList overload, the visible count is not updated here; the closing
        /// ApplyFilter reapplies the last filter and recounts it.
        /// </summary>
        public virtual void AddRange(IEnumerable<ListElement> list)
        {
            this.elements.AddRange(list);
            if (this.VisibleElementCount > 0 && this.HighlightedElmIndex == -1)
            {
                this.HighlightedElmIndex = 0;
            }
            this.RecalculateColumns();
            this.ApplyFilter();
        }

        public virtual void RemoveAllDead()
        {
            // FindAll builds a separate list, so removing while iterating it is allowed. An
            // element is kept only if it is a File whose path exists as a file or a Directory
            // whose path exists as a directory; an element of any other type matches both clauses
            // and is removed.
            foreach (ListElement dead in this.elements.FindAll((ListElement l) => (l.Type != ListElementType.File || !File.Exists(l.Path)) && (l.Type != ListElementType.Directory || !Directory.Exists(l.Path))))
            {
                this.Remove(dead);
            }
        }
        #region Nested type: Columns

        /// <summary>
        /// Layout state for the column view: which column is leftmost, how many columns fit, and
        /// each column's width.
        /// </summary>
        protected class Columns
        {
            public const int ColumnSpacing = 10;

            public const int MinVisibleColumns = 2;

            public int columnOffset;

            /// <summary>
            /// Number of columns from columnOffset that fit in MaxWidth, as set by
            /// CalculateMaxVisibleColumns.
            /// </summary>
            public int visibleColumns;

            /// <summary>
            /// Widest element per column, one entry for each column of visible elements.
            /// </summary>
            public List<int> maxWidths;

            public static int MaxElements
            {
                get
                {
                    // Rows per column: 165 divided, with integer division, by the height of "M" in
                    // the "dir" theme font plus rowSpacing; e.g. a 15 px font gives 165 / 20 = 8
                    // rows. It is measured again on each access.
                    return 165 / (TextRenderer.MeasureText("M", GuiManager.Theme.Fonts["dir"]).Height + rowSpacing);
                }
            }

            public int Count
            {
                get
                {
                    return this.maxWidths.Count;
                }
            }

            /// <summary>
            /// True when there are at least two columns but fewer than two fit on screen.
            /// </summary>
            public bool TruncationNeeded
            {
                get
                {
                    return this.maxWidths.Count >= MinVisibleColumns && this.visibleColumns < MinVisibleColumns;
                }
            }

            public Columns()
            {
                this.columnOffset = 0;
                this.visibleColumns = 0;
                this.maxWidths = new List<int>();
            }

            public void Clear()
            {
                this.columnOffset = 0;
                this.visibleColumns = 0;
                this.maxWidths.Clear();
            }
        }
        #endregion
    }
}
