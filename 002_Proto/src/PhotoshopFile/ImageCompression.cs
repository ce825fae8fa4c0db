using System.Diagnostics.CodeAnalysis;
using System.Drawing.Imaging;
using System.IO.Compression;

namespace PhotoshopFile
{
    public enum ImageCompression
    {
        /// <summary>
        /// Raw data.
        /// </summary>
        Raw = 0,

        /// <summary>
        /// RLE compression.
        /// </summary>
        Rle = 1,

        /// <summary>
        /// ZIP without prediction.
        /// </summary>
        Zip = 2,

        /// <summary>
        /// ZIP with prediction.
        /// </summary>
        ZipPrediction = 3,
    }
}
