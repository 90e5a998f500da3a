using System.IO;

namespace PelnoNor.Utils
{
	/// <summary>
	/// Writes values of any bit width to a stream, most significant bit first.
	/// </summary>
	public class BitWriter
	{
		private readonly Stream _stream;
		private int _byte;
		private int _bitCount;

		public BitWriter(Stream stream)
		{
			_stream = stream;
		}

		public void Write(int value, int bitCount)
		{
			for (int i = bitCount - 1; i >= 0; i--)
			{
				_byte = (_byte << 1) | ((value >> i) & 1);
				if (++_bitCount == 8)
				{
					_stream.WriteByte((byte)_byte);
					_byte = 0;
					_bitCount = 0;
				}
			}
		}

		/// <summary>
		/// Pads with 0-bits to a byte boundary and pushes the bytes to the stream; writing can go on
		/// afterwards.
		/// </summary>
		public void Flush()
		{
			if (_bitCount > 0)
				Write(0, 8 - _bitCount);
			_stream.Flush();
		}
	}
}
