using System.IO;

namespace Proto.Core.Utilities
{
    /// <summary>
    /// A file, folder or drive on disk, found by its path.
    /// </summary>
    public partial class DriveElement
    {
        public string Path { get; private set; }
        public string Name { get; private set; }
        public ElementType Type { get; private set; }

        public DriveElement(string path)
        {
            Path = path;
            Name = PathOperator.GetName(path);
            if (File.Exists(path))
                Type = ElementType.File;
            else if (new DirectoryInfo(path).Parent == null)
                Type = ElementType.Drive;
            else
                Type = ElementType.Directory;
        }
    }
}
