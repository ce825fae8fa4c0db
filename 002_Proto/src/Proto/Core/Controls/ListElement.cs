using System.Drawing;
using System.Windows.Forms;
using System.IO;

using Proto.Core.Utilities;
using Proto.Core.OS;

namespace Proto.Core.Controls
{
    public enum ListElementType
    {
        File,
        Directory,
        Drive = 3
    }
    public enum SelectionMode
    {
        None,
        Highlighted,
        Selected
    }
    public enum ProtoSortOrder { Ascending, Descending }
    public enum ProtoFilterType { MatchAny, MatchFirst, MatchAll }

    public enum ProtoSortType
    {
        /// <summary>
        /// Sort files by name.
        /// </summary>
        FileName,
        /// <summary>
        /// Sort files by extension.
        /// </summary>
        Extension,
        /// <summary>
        /// Sort files by last modification date.
        /// </summary>
        ModificationDate,
        /// <summary>
        /// Sort files by creation date.
        /// </summary>
        CreateDate,
        /// <summary>
        /// Sort files by last access date.
        /// </summary>
        LastAccessDate,
        /// <summary>
        /// Sort files by file size in bytes.
        /// </summary>
        Size
    }
}

namespace Proto.Core.Controls
{
    /// <summary>
    /// One entry of an ElementList: a file, folder or drive shown by name and found by path.
    /// </summary>
    public class ListElement : System.IComparable<ListElement>
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public ListElementType Type { get; set; }
        public bool Visible { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public object Tag { get; set; }

        public int Width
        {
            get { return GuiManager.Layout.MeasureText(Name, Font).Width; }
        }

        public int Height
        {
            get { return GuiManager.Layout.MeasureText(string.IsNullOrEmpty(Name) ? " " : Name, Font).Height; }
        }

        private Font Font
        {
            get { return GuiManager.Theme.Fonts[Type == ListElementType.File ? "file" : Type == ListElementType.Directory ? "dir" : "drive"]; }
        }

        public ListElement()
        {
            Visible = true;
        }

        /// <summary>
        /// A file or folder named after the last part of its path; a drive's text is its path up to
        /// the first tab, then the drive's details.
        /// </summary>
        public ListElement(string path, ListElementType type) : this()
        {
            Type = type;
            Name = type == ListElementType.Drive ? path : PathOperator.GetName(path);
            Path = type == ListElementType.Drive ? path.Split('\t')[0] : path;
        }

        public ListElement(string name, string path, ListElementType type) : this()
        {
            Name = name;
            Path = path;
            Type = type;
        }

        public DriveElement GetDriveElement()
        {
            return new DriveElement(Path);
        }

        public int CompareTo(ListElement other)
        {
            return other == null ? 1 : string.Compare(Name, other.Name, System.StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
