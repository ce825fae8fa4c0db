using System;
using System.Drawing;
using System.IO;

namespace Proto.Core.Utilities
{
    /// <summary>
    /// The image formats the program reads and converts, and loading without keeping the file locked.
    /// </summary>
    public static class ProtoImage
    {
        public static readonly string[] ImageFormats = { "bmp", "gif", "jpg", "jpeg", "png", "tif", "tiff", "ico" };

        public static bool CanHandleImageFormat(string path)
        {
            return Array.IndexOf(ImageFormats, PathOperator.GetExtension(path).ToLower()) != -1;
        }

        public static Image LoadFromFile(string path)
        {
            using (var stream = new MemoryStream(File.ReadAllBytes(PathOperator.NormalizePath(path))))
            using (var image = Image.FromStream(stream))
                return new Bitmap(image);
        }
    }
}
