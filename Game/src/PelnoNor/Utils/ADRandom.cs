namespace PelnoNor.Utils
{
	/// <summary>
	/// Seeded random generator (a 64-bit linear congruential one) that gives the same sequence for
	/// a seed on every platform.
	/// </summary>
	public class ADRandom
	{
		private ulong _state;

		public ADRandom(int seed)
		{
			_state = (ulong)seed;
		}

		/// <summary>
		/// A value in [0, 1).
		/// </summary>
		public double NextDouble()
		{
			_state = _state * 6364136223846793005UL + 1442695040888963407UL;
			return (_state >> 11) * (1.0 / (1UL << 53));
		}

		/// <summary>
		/// A value from minValue up to, but not including, maxValue.
		/// </summary>
		public int Next(int minValue, int maxValue)
		{
			return minValue + (int)(NextDouble() * (maxValue - minValue));
		}
	}
}
