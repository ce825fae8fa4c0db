/*
 * A single shared instance carries out file-system changes: renaming, image conversion, permanent
 * or recycle-bin deletion, moving or merging folders, and overwriting a file with random bytes.
 * Rename calls Convert and Move. Convert calls SupportedConversion, GetImageFormat and Delete.
 * Move recurses into itself and calls Delete after a merge. Scramble moves a file and then
 * overwrites it. Most methods catch their exceptions and return false, recording the error through
 * Engine.Log or Engine.Message, but Rename throws when the target name is taken.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using Proto.Plugins.FileManager;

namespace Proto.Core.Utilities
{
    /// <summary>
    /// Class which provides basic operations on file system and further function wrappers
    /// (converstions, deleting, moving/renaming and scrmbling contents of the file.
    /// </summary>
    public class FileOperations
    {
        /// <summary>
        /// Constants FileOperations.Instance is shared instance of the FileOperations.
        /// </summary>
        public static readonly FileOperations Instance = new FileOperations();

        /// <summary>
        /// Constructs shared instance of FilesOperations.
        /// </summary>
        private FileOperations()
        {
        }

        /// <summary>
        /// Gets extension from given extension - only works for supported file types
        /// @see FileOperations.Convert
        /// </summary>
        /// <param name="ext">string parameter contains adivsed extension name (e.g. "jpg")</param>
        /// <returns>ImageFormat for given extenstion or Jpeg in no filtered formats are specified</returns>
        public ImageFormat GetImageFormat(string ext)
        {
            // Lowercasing makes "PNG" and "png" match. Any extension not listed, including an
            // empty one, gives Jpeg rather than an error.
            ext = ext.ToLower();

            switch(ext)
            {
                case "png":
                    return ImageFormat.Png;
                case "jpeg":
                case "jpg":
                    return ImageFormat.Jpeg;
                case "bmp":
                    return ImageFormat.Bmp;
                case "gif":
                    return ImageFormat.Gif;
                case "ico":
                    return ImageFormat.Icon;
                case "tiff":
                case "tif":
                    return ImageFormat.Tiff;
                case "wmf":
                    return ImageFormat.Wmf;
                default:
                    return ImageFormat.Jpeg;
            }
        }


        /// <summary>
        /// Renames a file to given new path (also supports folders renames) -
        /// if path is not a file or directory it will rename volume label (windows only)
        /// </summary>
        /// <param name="path">path to the file</param>
        /// <param name="newPath">new path to the file</param>
        /// <param name="useConversion">if false - do not convert, fileConverted and convertedToExt will always false and empty</param>
        /// <returns>
        /// if action was successful return true, otherwise false
        /// Move to the recycle bin (safe deleting) can be done by the calling FileOperations.Delete
        /// </returns>
        /// <exception cref="System.Exception">Thrown when newPath is invalid (contains file or directory with this same name)</exception>
        public bool Rename(string path, string newPath, bool useConversion, out bool fileConverted, out string convertedToExt)
        {
            // Set only for renames that change just the case, such as C:\a\Foo.txt to
            // C:\a\foo.txt. The object then moves in two steps: first to a random name in the same
            // parent folder, then on to newPath.
            string tmpPath = null;
            string newFileName = PathOperator.GetName(newPath);

            fileConverted = false;
            convertedToExt = String.Empty;

            //we rename a file to the same name just with a different case
            if (path.ToLower() == newPath.ToLower())
                tmpPath = PathOperator.GetParentDirPath(path) + System.IO.Path.GetRandomFileName();
            else
            {
                // These checks are skipped for case-only renames, where newPath already exists as
                // the source itself. They run before any try block, so the exception reaches the
                // caller.
                if (Directory.Exists(newPath))
                    throw new Exception(String.Format("Can't rename to '{0}' - directory with that name already exists", newFileName));
                else if (File.Exists(newPath))
                    throw new Exception(String.Format("Can't rename to '{0}' - file with that name already exists", newFileName));
            }

            // A directory is checked first, then a file; if the path is neither, it is taken as a
            // drive whose volume label is changed.
            if (Directory.Exists(path))
            {
                try
                {
                    // If either step fails, the result is false; a failure in the second step
                    // moves the directory back to path.
                    if (tmpPath == null)
                        Directory.Move(path, newPath);
                    else
                    {
                        Directory.Move(path, tmpPath);
                        if (!Move(tmpPath, newPath))
                        {
                            Directory.Move(tmpPath, path);
                            return false;
                        }
                    }

                    return true;
                }
                catch
                {
                    return false;
                }
            }
            else if (File.Exists(path))
            {
                try
                {
                    if (tmpPath == null)
                    {
                        // Extensions are compared ignoring case, so photo.PNG to photo.png never
                        // converts.
                        string origExtension = PathOperator.GetExtension(path);
                        string newExtension = PathOperator.GetExtension(newPath);

                        bool convResult = false;
                        // Convert runs only when the extensions differ and useConversion is set.
                        // It writes the new image, deletes the original and points path at the new
                        // file, so the Move below moves the converted file.
                        if (origExtension.ToLower() != newExtension.ToLower())
                            if (useConversion)
                                convResult = Convert(ref path, newExtension);

                        // When the conversion is unsupported or fails, the original file is still
                        // moved to newPath unchanged, and fileConverted stays false.
                        // A conversion that already wrote newPath leaves nothing to move.
                        bool moveResult = path == newPath || Move(path, newPath);

                        if (convResult)
                        {
                            fileConverted = true;
                            convertedToExt = newExtension;
                        }

                        return moveResult;
                    }
                    else
                    {
                        // This case-only file rename needs no conversion, because the extensions
                        // match ignoring case. A failed second step moves the file back to path.
                        if (!Move(path, tmpPath))
                            return false;
                        if (Move(tmpPath, newPath))
                            return true;
                        Move(tmpPath, path);

                        return false;
                    }
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                try
                {
                    // The first character is used as the drive letter, so "D:\" gives "D", and all
                    // of newPath becomes the label. An empty path throws here and gives false.
                    DriveInfo di = new DriveInfo(path[0].ToString());
                    di.VolumeLabel = newPath;
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Checks if FileOperations support this kind of extension
        /// </summary>
        /// <param name="fromExtension">current extension - has to be one of the ProtoImage.ImageFormats</param>
        /// <param name="toExtension">new extension - has to be one of the ProtoImage.ImageFormats</param>
        /// <returns>true if suppored, false otherwise</returns>
        public bool SupportedConversion(string fromExtension, string toExtension)
        {
            //actually GDI has problems with .psd format as well
            //but if we are converting TO psd format it won't throw an exception
            //while converting FROM psd it will trow OutOfMemoryException

            fromExtension = fromExtension.ToLower();
            // Exact string lookup against ProtoImage.ImageFormats, so only entries stored there in
            // lowercase can match.
            toExtension = toExtension.ToLower();

            if (Array.IndexOf(ProtoImage.ImageFormats, fromExtension) != -1 &&
                Array.IndexOf(ProtoImage.ImageFormats, toExtension) != -1)
            {
                // psd can be a source but never a target: psd to png passes if both are listed,
                // while png to psd gives false.
                if (toExtension == "psd")
                    return false;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Scrambles contents of the file path and returns the new path to it
        /// The contents of the file will be changed but the metadata will be left intact
        /// </summary>
        /// <param name="path">path to the file</param>
        /// <returns>path to the scrambled file (could be new path - because also the file name will be scrambled)</returns>
        public string Scramble(string path)
        {
            // Clears read-only first, because the later File.OpenWrite would be refused on a
            // read-only file.
            FileAttributes attr = File.GetAttributes(path);
            if ((attr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                File.SetAttributes(path, attr &= ~FileAttributes.ReadOnly);

            // Seeded from the clock and used only to pick the new name; the file contents come
            // from the RandomNumberGenerator below.
            Random r = new Random((int)DateTime.Now.Ticks);

            string newPath;

            string pPath = PathOperator.GetParentDirPath(path);

            do
            {
                // Draws a number in 0..int.MaxValue-1 as the new name, which has no extension, and
                // draws again until no file or folder has that name.
                newPath = pPath + r.Next(int.MaxValue).ToString();
            }
            while (File.Exists(newPath) || Directory.Exists(newPath));

            pPath = newPath;

            // For a directory this only renames it, and the overwrite below is skipped. If the
            // move did not happen, the rest works on path itself and returns it.
            if (!FileOperations.Instance.Move(path, pPath))
                pPath = path;

            if (File.Exists(pPath))
            {
                long length = new FileInfo(pPath).Length;
                long total = 0;

                // Files under 1024 bytes use a buffer of their exact length, larger ones 5120
                // bytes. A 12000-byte file is written as 5120, 5120 and 1760 bytes, and a
                // zero-length file is not written at all.
                int n = length < 1024 ? (int)length : 5 * 1024;
                byte[] buffer = new byte[n]; // Fills with zeros

                RandomNumberGenerator rng = RandomNumberGenerator.Create();
                // OpenWrite starts at offset 0 without truncating, so the existing bytes are
                // overwritten in place and the length stays the same.
                FileStream stream = File.OpenWrite(pPath);

                while (total < length)
                {
                    rng.GetBytes(buffer); // Fills with random numbers
                    int count = (int)Math.Min(n, length - total);
                    stream.Write(buffer, 0, count);
                    // Adds n rather than count; only the final pass writes fewer bytes, and the
                    // loop ends right after it.
                    total += n;
                }

                stream.Close();
            }

            return pPath;
        }

        /// <summary>
        /// Processes conversion of the file to the specified new format (if conversion is supported)
        /// </summary>
        /// <param name="path">path to the file</param>
        /// <param name="toExtension">extension to convert to</param>
        public bool Convert(ref string path, string toExtension)
        {
            // Accepts both ".jpg" and "jpg".
            if (toExtension.StartsWith("."))
                toExtension = toExtension.Substring(1);

            string origExtension = PathOperator.GetExtension(path);

            // An unsupported pair returns false without touching the file.
            if (!SupportedConversion(origExtension, toExtension))
                return false;

            string newPath;

            try
            {
                // Cuts at the last occurrence of the old extension and appends the new one: with
                // extension png, C:\p\a.png becomes C:\p\a.jpg (or a free name beside it, such as
                // C:\p\a01.jpg, when a.jpg already exists).
                newPath = Utils.GetNewFileName(path.Remove(path.LastIndexOf(origExtension)) + toExtension);

                using (System.Drawing.Image i = ProtoImage.LoadFromFile(path))
                {
                    // The comparison is case-sensitive, so "JPG" takes the else branch.
                    // GetImageFormat still maps it to Jpeg there, but with default encoder
                    // settings instead of quality 100.
                    if (toExtension == "jpg" || toExtension == "jpeg")
                    {
                        System.Drawing.Imaging.EncoderParameter parameter = new System.Drawing.Imaging.EncoderParameter(
                            System.Drawing.Imaging.Encoder.Quality, 100L);

                        EncoderParameters eps = new EncoderParameters(1);
                        eps.Param[0] = parameter;

                        ImageCodecInfo encoder = null;

                        // Picks the installed encoder whose MIME type is JPEG, so that the quality
                        // parameter can be passed to Save.
                        foreach (ImageCodecInfo e in ImageCodecInfo.GetImageEncoders())
                        {
                            if (e.MimeType == "image/jpeg")
                            {
                                encoder = e;
                                break;
                            }
                        }

                        i.Save(newPath, encoder, eps);
                    }
                    else
                        i.Save(newPath, GetImageFormat(toExtension));
                }

                //delete the original file
                Delete(path, false);
                // Runs only after a successful save and after the using block has disposed the
                // loaded image. The result of Delete is ignored, and the caller sees the new path
                // through ref. Any exception earlier leaves path unchanged and the original file
                // in place.
                path = newPath;
                return true;
            }
            catch 
            {
                return false;
            }
        }

        /// <summary>
        /// deletes (sends to the recycle) given file system objects (files or folders)
        /// </summary>
        /// <param name="path">file or folder to delete</param>
        /// <param name="sendToRecycleBin">send files/folders to recycle bin or delete them (without possibility of recovery)</param>
        public bool Delete(string path, bool sendToRecycleBin)
        {
            try
            {
                // Handles a file, a folder, or neither; a path that is neither returns true
                // without any change.
                if (File.Exists(path))
                {
                    if (!sendToRecycleBin)
                    {
                        try
                        {
                            // If permanent deletion is refused, it retries once with read-only
                            // cleared; any other error falls to the outer catch, which logs it and
                            // returns false.
                            System.IO.File.Delete(path);
                        }
                        catch (UnauthorizedAccessException)
                        {
                            FileAttributes attr = File.GetAttributes(path);
                            if ((attr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                                File.SetAttributes(path, attr &= ~FileAttributes.ReadOnly);
                            System.IO.File.Delete(path);
                        }

                        return true;
                    }
                    else
                        return  InteropSHFileOperation.FileHandler.DeleteToRecycleBin(path);
                }
                else if (Directory.Exists(path))
                {
                    // Uses the ToProtoDirPath form for listing and switches back to
                    // ToSystemDirPath for the retry and for the recycle-bin call.
                    path = PathOperator.ToProtoDirPath(path);

                    if (!sendToRecycleBin)
                    {
                        // Lists the whole tree first, then sets every read-only file and subfolder
                        // to Normal, because a recursive Directory.Delete fails on read-only
                        // files.
                        string[] files = Directory.GetFiles(path, "*", SearchOption.AllDirectories);
                        string[] subDirs = Directory.GetDirectories(path, "*", SearchOption.AllDirectories);

                        foreach (string file in files)
                            if ((System.IO.File.GetAttributes(file) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                                System.IO.File.SetAttributes(file, FileAttributes.Normal);

                        foreach (string s in subDirs)
                            if ((System.IO.File.GetAttributes(s) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                                System.IO.File.SetAttributes(s, FileAttributes.Normal);

                        try
                        {
                            // If deletion fails, it retries once after clearing read-only on the
                            // folder itself; a second failure goes to the outer catch.
                            System.IO.Directory.Delete(path, true);
                        }
                        catch
                        {
                            path = PathOperator.ToSystemDirPath(path);

                            if ((System.IO.File.GetAttributes(path) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                                System.IO.File.SetAttributes(path, FileAttributes.Normal);

                            System.IO.Directory.Delete(path, true);
                        }

                        return true;
                    }
                    else
                        return InteropSHFileOperation.FileHandler.DeleteToRecycleBin(PathOperator.ToSystemDirPath(path));
                }

                return true;
            }
            catch (Exception exc)
            {
                Engine.Log(exc, true);
                return false;
            }
        }

        /// <summary>
        /// Moves file from one location to another
        /// </summary>
        /// <param name="path">
        /// path to the file - if it's a directory that already exists at the destination, its files and subdirectories are merged into it
        /// </param>
        /// <param name="newPath">new target for the given path</param>
        /// <returns>true if moving was successfull, false if not</returns>
        public bool Move(string path, string newPath)
        {
            // The merge path runs when path starts with newPath (a case-sensitive check) and the
            // last names match ignoring case. If either side is then not an existing directory,
            // the method falls through to return false without changes.
            if (path.StartsWith(newPath) && PathOperator.GetName(path).ToLower() == PathOperator.GetName(newPath).ToLower())
            {
                if (Directory.Exists(path) && Directory.Exists(newPath))
                {
                    // Each child is moved to destPath followed by its own name.
                    string destPath = PathOperator.ToProtoDirPath(newPath);

                    bool subdirsSuccessfull = false;
                    bool filesSuccessfull = false;

                    try
                    {
                        string[] files = Directory.GetFiles(path);
                        int successFiles = 0;
                        // Each file goes through Move again, and all of them must succeed for
                        // filesSuccessfull to be true.
                        foreach (string file in files)
                        {
                            if (Move(file, destPath + PathOperator.GetName(file)))
                                successFiles++;
                        }

                        if (successFiles == files.Length)
                            filesSuccessfull = true;

                    }
                    catch (Exception exc)
                    {
                        // An exception while listing or partway through the loop leaves the flag
                        // false and shows its message.
                        Engine.Message = exc.Message;
                    }

                    try
                    {
                        string[] dirs = Directory.GetDirectories(path);
                        int successDirs = 0;
                        // A subfolder whose name matches the destination's and whose path starts
                        // with it starts another nested merge.
                        foreach (string s in dirs)
                            if (Move(s, destPath + PathOperator.GetName(s)))
                                successDirs++;

                        if (successDirs == dirs.Length)
                            subdirsSuccessfull = true;                        
                    }
                    catch (Exception exc)
                    {
                        Engine.Message = exc.Message;
                    }

                    // The source folder is deleted permanently only if every file and subfolder
                    // moved; otherwise it stays with whatever is left in it.
                    if (subdirsSuccessfull)
                    {
                        if (filesSuccessfull)
                            Delete(path, false);
                    }

                    // Returns true only if both files and subfolders fully succeeded.
                    if (subdirsSuccessfull)
                        return filesSuccessfull;

                    return false;
                }
            }
            else
            {
                try
                {
                    // A plain file or directory move. A path that is neither changes nothing and
                    // still gives true, while an existing target makes the framework move throw
                    // and the result false.
                    if (File.Exists(path))
                        File.Move(path, newPath);
                    else if (Directory.Exists(path))
                        Directory.Move(path, newPath);

                    return true;
                }
                catch (Exception exc)
                {
                    Engine.Message = exc.Message;
                    return false;
                }
            }

            // Reached only when the merge condition held but one side was not an existing
            // directory.
            return false;
        }
    }
}
