/*
 * A BinaryWriter that emits multi-byte integers in big-endian order. Each integer override
 * reverses the value's bytes in place with SwapBytes and then hands the value to the base writer,
 * which writes little-endian. On a little-endian machine 0x01020304 therefore lands as 01 02 03
 * 04.
 */
using System.IO;

namespace PhotoshopFile
{
	public class BinaryReverseWriter : BinaryWriter
	{
		public bool AutoFlush = false;

		public BinaryReverseWriter(System.IO.Stream a_stream)
			: base(a_stream)
		{

		}

		/// <summary>
		/// Writes a length byte, at most 255 characters so the count fits in that byte, then zero
		/// padding up to an even total. "ab" takes 3 bytes plus one pad; "abc" takes 4 and needs
		/// none.
		/// </summary>
		public void WritePascalString(string s)
		{
			char[] chars;

			if (s.Length > 255)
				chars = s.Substring(0, 255).ToCharArray();
			else
				chars = s.ToCharArray();

			this.Write((byte)chars.Length);
			this.Write(chars);

			int l = chars.Length + 1;

			if ((l % 2) == 0)
				return;
			else
				for (int i = 0; i < ((2 - (l % 2))); i++)
					this.Write((byte)0);

			if (this.AutoFlush) this.Flush();
		}

		public override unsafe void Write(short val)
		{
			SwapBytes((byte*)&val, sizeof(short));
			base.Write(val);

			if (this.AutoFlush) this.Flush();
		}

		public override unsafe void Write(int val)
		{
			SwapBytes((byte*)&val, sizeof(int));
			base.Write(val);

			if (this.AutoFlush) this.Flush();
		}

		public override unsafe void Write(long val)
		{
			SwapBytes((byte*)&val, sizeof(long));
			base.Write(val);

			if (this.AutoFlush) this.Flush();
		}

		public override unsafe void Write(ushort val)
		{
			SwapBytes((byte*)&val, sizeof(ushort));
			base.Write(val);

			if (this.AutoFlush) this.Flush();
		}

		public override unsafe void Write(uint val)
		{
			SwapBytes((byte*)&val, sizeof(uint));
			base.Write(val);

			if (this.AutoFlush) this.Flush();
		}

		public override unsafe void Write(ulong val)
		{
			SwapBytes((byte*)&val, sizeof(ulong));
			base.Write(val);

			if (this.AutoFlush) this.Flush();
		}

		protected unsafe void SwapBytes(byte* ptr, int nLength)
		{
			// Swaps byte i with byte nLength-1-i across the first half; for four bytes that swaps
			// 0 with 3 and 1 with 2.
			for (var i = 0L; i < (nLength / 2); i++)
			{
				var tmp = *(ptr + i);
				*(ptr + i) = *(ptr + nLength - i - 1);
				*(ptr + nLength - i - 1) = tmp;
			}
		}

	}
}
