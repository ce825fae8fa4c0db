/*
 * Stand-in for InteropSHFileOperation.FileHandler, the wrapper of the Windows shell's
 * delete-with-undo (SHFileOperation, FO_DELETE with FOF_ALLOWUNDO). Here the recycle bin is the
 * desktop's trash folder ($XDG_DATA_HOME/Trash, else ~/.local/share/Trash): the item is moved into
 * its files/ folder and an info/<name>.trashinfo records where it came from, so it can be put back
 * (by the desktop's trash, or by moving it back to the recorded Path).
 */
using System;
using System.IO;

namespace InteropSHFileOperation
{
    public static class FileHandler
    {
        public static bool DeleteToRecycleBin(string path)
        {
            try
            {
                string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
                if (String.IsNullOrEmpty(dataHome))
                    dataHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".local/share");
                string files = Path.Combine(dataHome, "Trash/files");
                string info = Path.Combine(dataHome, "Trash/info");
                Directory.CreateDirectory(files);
                Directory.CreateDirectory(info);

                path = Path.GetFullPath(path.TrimEnd(Path.DirectorySeparatorChar));
                string name = Path.GetFileName(path);
                string trashName = name;
                for (int i = 2; File.Exists(Path.Combine(info, trashName + ".trashinfo")) ||
                    File.Exists(Path.Combine(files, trashName)) || Directory.Exists(Path.Combine(files, trashName)); i++)
                    trashName = name + "." + i;

                File.WriteAllText(Path.Combine(info, trashName + ".trashinfo"), String.Format(
                    "[Trash Info]\nPath={0}\nDeletionDate={1:yyyy-MM-ddTHH:mm:ss}\n", Uri.EscapeUriString(path), DateTime.Now));
                string target = Path.Combine(files, trashName);
                if (Directory.Exists(path))
                    MoveDirectory(path, target);
                else
                    MoveFile(path, target);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // a move to another file system is a copy and a delete
        static void MoveFile(string from, string to)
        {
            try { File.Move(from, to); }
            catch (IOException) { File.Copy(from, to); File.Delete(from); }
        }

        static void MoveDirectory(string from, string to)
        {
            try { Directory.Move(from, to); }
            catch (IOException)
            {
                Directory.CreateDirectory(to);
                foreach (string f in Directory.GetFiles(from))
                    MoveFile(f, Path.Combine(to, Path.GetFileName(f)));
                foreach (string d in Directory.GetDirectories(from))
                    MoveDirectory(d, Path.Combine(to, Path.GetFileName(d)));
                Directory.Delete(from);
            }
        }
    }
}
