/*
 * Shuffles a list in place by Fisher–Yates: each position i in turn swaps with a random index from
 * i to count−1. The overloads differ only in the random source, and Switch swaps two elements by
 * index.
 */
using System;
using System.Collections.Generic;
using GarleVia.Utils.Extensions;
using PelnoNor.Utils;

namespace GarleVia.Libraries.Utils
{
	public static class ListExtensions
	{
		public static void Shuffle<T>(this IList<T> list)
		{
			int count = list.Count;
			for (int i = 0; i < count; i++)
			{
				// The int overload of Range excludes its maximum, so the pick lies in i..count−1;
				// picking i itself leaves that element in place.
				int randomElem = UnityEngine.Random.Range(i, count);
				var temp = list[randomElem];
				list[randomElem] = list[i];
				list[i] = temp;
			}
		}

		public static void Shuffle<T>(this IList<T> list, Random random)
		{
            // A null generator falls back to Unity's global one.
            if (random == null)
            {
                list.Shuffle();
                return;
            }

            int count = list.Count;
			for (int i = 0; i < count; i++)
			{
				int randomElem = random.Next(i, count);
				var temp = list[randomElem];
				list[randomElem] = list[i];
				list[i] = temp;
			}
		}

		public static void Shuffle<T>(this IList<T> list, ADRandom random)
		{
			int count = list.Count;
			for (int i = 0; i < count; i++)
			{
				int randomElem = random.Next(i, count);
				var temp = list[randomElem];
				list[randomElem] = list[i];
				list[i] = temp;
			}
		}

		public static void Switch<T>(this IList<T> list, int index1, int index2)
		{
			var element = list[index1];
			list[index1] = list[index2];
			list[index2] = element;
		}
	}
}
