/*
 * One block of a Photoshop file's image resources section: the "8BIM" signature, a 16-bit id,
 * a padded Pascal name and a 32-bit length followed by that many data bytes (padded to even).
 * Typed resources such as Thumbnail are built from a read block through the copy constructor
 * and decode its Data through DataReader.
 */
using System.IO;

namespace PhotoshopFile
{
	public class ImageResource
	{
		public short ID { get; set; }
		public string Name { get; set; }
		public byte[] Data { get; set; }

		/// <summary>
		/// A big-endian reader over the resource's data.
		/// </summary>
		public BinaryReverseReader DataReader
		{
			get { return new BinaryReverseReader(new MemoryStream(this.Data)); }
		}

		public ImageResource(ImageResource imgRes)
		{
			this.ID = imgRes.ID;
			this.Name = imgRes.Name;
			this.Data = (byte[])imgRes.Data.Clone();
		}

		public ImageResource(BinaryReverseReader reader)
		{
			string signature = new string(reader.ReadChars(4));
			if (signature != "8BIM")
				throw new IOException("Could not read an image resource");

			this.ID = reader.ReadInt16();
			this.Name = reader.ReadPascalString();

			int length = reader.ReadInt32();
			this.Data = reader.ReadBytes(length);

			if (reader.BaseStream.Position % 2 == 1)
				reader.ReadByte();
		}
	}
}
