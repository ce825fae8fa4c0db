using System;
using System.IO;

namespace Proto.Core.Utilities
{
    /// <summary>
    /// Sizes and counts of a file, or of everything under a folder or drive.
    /// </summary>
    public partial class DriveElement
    {
        /// <summary>
        /// Bytes of the file, or of all files under the folder
        /// </summary>
        public long GetSize()
        {
            long size, files, folders;
            Measure(out size, out files, out folders);
            return size;
        }

        /// <summary>
        /// 1 for a file, or the number of files under the folder
        /// </summary>
        public long GetFileCount()
        {
            long size, files, folders;
            Measure(out size, out files, out folders);
            return files;
        }

        /// <summary>
        /// 0 for a file, or the number of folders under the folder
        /// </summary>
        public long GetFolderCount()
        {
            long size, files, folders;
            Measure(out size, out files, out folders);
            return folders;
        }

        private void Measure(out long size, out long files, out long folders)
        {
            size = files = folders = 0;
            if (Type == ElementType.File)
            {
                size = new FileInfo(Path).Length;
                files = 1;
                return;
            }
            MeasureDir(new DirectoryInfo(Path), ref size, ref files, ref folders);
            folders--;
        }

        private static void MeasureDir(DirectoryInfo dir, ref long size, ref long files, ref long folders)
        {
            folders++;
            try
            {
                foreach (FileInfo file in dir.GetFiles())
                {
                    size += file.Length;
                    files++;
                }
                // links to folders are not followed
                foreach (DirectoryInfo sub in dir.GetDirectories())
                    if ((sub.Attributes & FileAttributes.ReparsePoint) == 0)
                        MeasureDir(sub, ref size, ref files, ref folders);
            }
            catch (UnauthorizedAccessException) { }
            catch (IOException) { }
        }
    }
}
