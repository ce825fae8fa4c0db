/*
 * A BinaryReader that reads multi-byte integers in big-endian order, as Photoshop files store
 * them: each integer is read by the base reader and its bytes are then reversed.
 */
using System.IO;
using System.Text;

namespace PhotoshopFile
{
	public class BinaryReverseReader : BinaryReader
	{
		public BinaryReverseReader(Stream a_stream)
			: base(a_stream)
		{
		}

		/// <summary>
		/// Reads a length byte and that many characters, then skips the pad byte that makes the
		/// total even (the counterpart of BinaryReverseWriter.WritePascalString).
		/// </summary>
		public string ReadPascalString()
		{
			byte length = this.ReadByte();
			string s = Encoding.ASCII.GetString(this.ReadBytes(length));

			if (((length + 1) % 2) != 0)
				this.ReadByte();

			return s;
		}

		public override short ReadInt16()
		{
			return (short)ReadUInt16();
		}

		public override int ReadInt32()
		{
			return (int)ReadUInt32();
		}

		public override long ReadInt64()
		{
			return (long)ReadUInt64();
		}

		public override ushort ReadUInt16()
		{
			ushort val = base.ReadUInt16();
			return (ushort)((val >> 8) | (val << 8));
		}

		public override uint ReadUInt32()
		{
			uint val = base.ReadUInt32();
			return (val >> 24) | ((val >> 8) & 0xFF00) | ((val << 8) & 0xFF0000) | (val << 24);
		}

		public override ulong ReadUInt64()
		{
			ulong val = base.ReadUInt64();
			return ((ulong)ReverseUInt32((uint)val) << 32) | ReverseUInt32((uint)(val >> 32));
		}

		private static uint ReverseUInt32(uint val)
		{
			return (val >> 24) | ((val >> 8) & 0xFF00) | ((val << 8) & 0xFF0000) | (val << 24);
		}
	}
}
