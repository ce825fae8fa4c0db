/*
 * Back-fills a 32-bit length prefix for the data written after it. The constructor notes where the
 * prefix goes, writes a four-byte placeholder through the big-endian writer and records the
 * position just past it. Write, which Dispose also runs, seeks back, stores the number of bytes
 * written since then, and returns to the end. The stream must be seekable.
 */
using System;

namespace PhotoshopFile
{
	/// <summary>
	/// Writes a length value to stream upon closing/disposing.
	/// </summary>
	/// <remarks>
	/// Following the methods StartTaggedBlock, EndTaggedBlock is considered
	/// best pactice.
	/// </remarks>
	internal class LengthWriter : IDisposable
	{
		#region Fields

		private long m_startPosition;
		private BinaryReverseWriter m_writer;
		private long m_lengthPosition = long.MinValue;

		#endregion

		#region Constructors

		/// <summary>
		/// Ininitializes a new instance of the <see cref="LengthWriter"/> class.
		/// </summary>
		public LengthWriter(BinaryReverseWriter writer)
		{
			m_writer = writer;
			m_lengthPosition = m_writer.BaseStream.Position;
			m_writer.Write(0xFEEDFEED);
			m_startPosition = m_writer.BaseStream.Position;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Stop waiting for begin/end of declared value and write value.
		/// </summary>
		public void Write()
		{
			if (m_lengthPosition != long.MinValue)
			{
				var currentPosition = m_writer.BaseStream.Position;
				m_writer.BaseStream.Position = m_lengthPosition;
				// Example: prefix at 100 and data from 104 up to 134 gives 30; the prefix's own
				// four bytes are not counted.
				var length = currentPosition - m_startPosition;
				m_writer.Write((uint) length);
				m_writer.BaseStream.Position = currentPosition;
				// Clearing the position makes later Write or Dispose calls do nothing, so the
				// prefix is written only once.
				m_lengthPosition = long.MinValue;
			}
		}

		public void Dispose()
		{
			Write();
		}

		#endregion
	}
}
