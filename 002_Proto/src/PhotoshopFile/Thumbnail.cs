/*
 * Decodes a thumbnail image resource into a Bitmap during construction. The constructor reads a
 * header of six 32-bit and two 16-bit fields from the resource's DataReader. Format 1 means the
 * remaining bytes are a JFIF image, which GDI+ decodes. Any other format yields a 24-bit bitmap
 * sized from the header's width and height.
 */
using System.Drawing;
using System.IO;

namespace PhotoshopFile
{
	/// <summary>
	/// Thumbnail resource («1033» and «1036»).
	/// </summary>
	public class Thumbnail : ImageResource
	{
		/// <summary>
		/// Thumbnail image.
		/// </summary>
		/// <remarks>
		/// Format is 24-bit RGB or 32-bit RGBA for Photoshop 4.0+ thumbnails,
		/// or 24-bit BGR for Photoshop 5.0+ thumbnails.
		/// </remarks>
		public Bitmap Image
		{
			get { return m_thumbnailImage; }
			set { m_thumbnailImage = value; }
		}
		private Bitmap m_thumbnailImage;

		/// <summary>
		/// Ininitializes a new instance of the <see cref="Thumbnail"/> class.
		/// </summary>
		public Thumbnail(ImageResource imgRes)
			: base(imgRes)
		{
			using (var reader = this.DataReader)
			{
				int format = reader.ReadInt32();
				int width = reader.ReadInt32();
				int height = reader.ReadInt32();
				int widthBytes = reader.ReadInt32();
				int totalSize = reader.ReadInt32();
				int sizeAfterComp = reader.ReadInt32();
				short bitsPerPixel = reader.ReadInt16();
				short planes = reader.ReadInt16();
				
				if (format == 1)
				{
					// kJpegRGB
					// Thumbnail is in JFIF format

					var thumbData = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));

					using (var stream = new MemoryStream(thumbData))
					{
						// Clone makes the bitmap independent of the MemoryStream, which the using
						// block disposes right after.
						m_thumbnailImage = (Bitmap)Bitmap.FromStream(stream).Clone();
					}
				}
				else
				{
					// kRawRGB
					m_thumbnailImage = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
				}
			}
		}
	}
}
