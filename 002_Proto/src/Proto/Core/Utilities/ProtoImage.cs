using System;
using System.Drawing;
using System.IO;
using PhotoshopFile;

namespace Proto.Core.Utilities
{
    /// <summary>
    /// The image formats the program reads and converts, and loading without keeping the file locked.
    /// </summary>
    public static class ProtoImage
    {
        public static readonly string[] ImageFormats = { "bmp", "gif", "jpg", "jpeg", "png", "tif", "tiff", "ico", "psd" };

        public static bool CanHandleImageFormat(string path)
        {
            return Array.IndexOf(ImageFormats, PathOperator.GetExtension(path).ToLower()) != -1;
        }

        public static Image LoadFromFile(string path)
        {
            if (PathOperator.GetExtension(path).ToLower() == "psd")
                return LoadPsdThumbnail(path);
            using (var stream = new MemoryStream(File.ReadAllBytes(PathOperator.NormalizePath(path))))
            using (var image = Image.FromStream(stream))
                return new Bitmap(image);
        }

        /// <summary>
        /// GDI can't read psd: the thumbnail resource (1036, or 1033 of Photoshop 4) stands for the image.
        /// </summary>
        private static Image LoadPsdThumbnail(string path)
        {
            using (var reader = new BinaryReverseReader(new MemoryStream(File.ReadAllBytes(PathOperator.NormalizePath(path)))))
            {
                if (new string(reader.ReadChars(4)) != "8BPS")
                    throw new IOException("Not a Photoshop file");
                reader.BaseStream.Position = 26;
                uint colorModeDataLength = reader.ReadUInt32();
                reader.BaseStream.Position += colorModeDataLength;
                long end = reader.ReadUInt32() + reader.BaseStream.Position;
                ImageResource thumbnail = null;
                while (reader.BaseStream.Position < end)
                {
                    var resource = new ImageResource(reader);
                    if (resource.ID == 1036 || (resource.ID == 1033 && thumbnail == null))
                        thumbnail = resource;
                }
                if (thumbnail == null)
                    throw new IOException("Photoshop file without a thumbnail");
                return new Thumbnail(thumbnail).Image;
            }
        }
    }
}
