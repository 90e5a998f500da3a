/*
 * Returns the value for a key, or defaultValue (the type's default if omitted) when the key is
 * absent, instead of throwing.
 */
using System.Collections.Generic;

namespace GarleVia.Utils.Extensions
{
	public static class DictionaryExtensions
	{
		public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default(TValue))
		{
		    TValue value;
			return dictionary.TryGetValue(key, out value) ? value : defaultValue;
		}
	}
}
