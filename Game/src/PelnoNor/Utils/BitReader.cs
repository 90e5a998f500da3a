using System.IO;

namespace PelnoNor.Utils
{
	/// <summary>
	/// Reads values of any bit width from a stream, most significant bit first.
	/// </summary>
	public class BitReader
	{
		private readonly Stream _stream;
		private int _byte;
		private int _bitsLeft;

		public BitReader(Stream stream)
		{
			_stream = stream;
		}

		public ulong Read(int bitCount)
		{
			ulong value = 0;
			for (int i = 0; i < bitCount; i++)
			{
				if (_bitsLeft == 0)
				{
					_byte = _stream.ReadByte();
					if (_byte < 0)
						throw new EndOfStreamException();
					_bitsLeft = 8;
				}

				_bitsLeft--;
				value = (value << 1) | (uint)((_byte >> _bitsLeft) & 1);
			}

			return value;
		}

		public void Skip(int bitCount)
		{
			for (; bitCount > 32; bitCount -= 32)
				Read(32);
			Read(bitCount);
		}

		/// <summary>
		/// Reads whole bytes from the current bit position, which need not be on a byte boundary.
		/// </summary>
		public byte[] ReadBytes(int count)
		{
			var bytes = new byte[count];
			for (int i = 0; i < count; i++)
				bytes[i] = (byte)Read(8);
			return bytes;
		}
	}
}
