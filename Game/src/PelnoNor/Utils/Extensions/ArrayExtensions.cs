/*
 * Returns a new array one element shorter, without the element at index; e.g. [a, b, c] with index
 * 1 gives [a, c].
 */
using System;

namespace PelnoNor.Utils.Extensions
{
	public static class ArrayExtensions
	{
		public static T[] RemoveAt<T>(this T[] source, int index)
		{
			T[] dest = new T[source.Length - 1];
			if (index > 0)
				Array.Copy(source, 0, dest, 0, index);

			if (index < source.Length - 1)
				Array.Copy(source, index + 1, dest, index, source.Length - index - 1);

			return dest;
		}
	}
}
