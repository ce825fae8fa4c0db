using System;
using System.Collections.Generic;
using System.IO;

namespace Proto.Core.Utilities
{
    public partial class DriveElement
    {
        /// <summary>
        /// Bytes of the file, or of all the files under the folder.
        /// </summary>
        public long Size
        {
            get
            {
                if (Type == ElementType.File)
                    return new FileInfo(Path).Length;
                long size = 0;
                foreach (string file in AllFiles())
                    try { size += new FileInfo(file).Length; }
                    catch (IOException) { }
                return size;
            }
        }

        /// <summary>
        /// 1 for a file, else the number of files under the folder.
        /// </summary>
        public long FileCount
        {
            get { return Type == ElementType.File ? 1 : AllFiles().Count; }
        }

        /// <summary>
        /// The number of folders under the folder (0 for a file).
        /// </summary>
        public long FolderCount
        {
            get { return Type == ElementType.File ? 0 : AllDirectories(Path).Count; }
        }

        public FileAttributes Attributes
        {
            get { return File.GetAttributes(Path); }
        }

        public DateTime CreationDate
        {
            get { return File.GetCreationTime(Path); }
            set { if (Type == ElementType.File) File.SetCreationTime(Path, value); else Directory.SetCreationTime(Path, value); }
        }

        public DateTime LastModification
        {
            get { return File.GetLastWriteTime(Path); }
            set { if (Type == ElementType.File) File.SetLastWriteTime(Path, value); else Directory.SetLastWriteTime(Path, value); }
        }

        public DateTime LastAccessed
        {
            get { return File.GetLastAccessTime(Path); }
            set { if (Type == ElementType.File) File.SetLastAccessTime(Path, value); else Directory.SetLastAccessTime(Path, value); }
        }

        /// <summary>
        /// The files and folders directly in the folder.
        /// </summary>
        public IEnumerable<DriveElement> GetAll()
        {
            var all = new List<DriveElement>();
            foreach (string entry in Directory.GetFileSystemEntries(Path))
                all.Add(new DriveElement(Directory.Exists(entry) ? PathOperator.ToProtoDirPath(entry) : entry));
            return all;
        }

        private List<string> AllFiles()
        {
            var files = new List<string>();
            foreach (string dir in AllDirectories(Path, true))
                try { files.AddRange(Directory.GetFiles(dir)); }
                catch (UnauthorizedAccessException) { }
            return files;
        }

        // folders under dir (and dir itself when asked), skipping those that can't be read
        private static List<string> AllDirectories(string dir, bool withItself = false)
        {
            var dirs = new List<string>();
            if (withItself)
                dirs.Add(dir);
            try
            {
                foreach (string sub in Directory.GetDirectories(dir))
                {
                    if ((File.GetAttributes(sub) & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
                        continue;
                    dirs.AddRange(AllDirectories(sub, true));
                }
            }
            catch (UnauthorizedAccessException) { }
            return dirs;
        }
    }
}
