using System.Collections.Generic;

namespace AlteRex
{
	internal static class _DictionaryExtensions
	{
		/// <summary>
		/// The value under key, or default when the dictionary lacks it.
		/// </summary>
		public static TValue GetValue<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
		{
			dictionary.TryGetValue(key, out var value);
			return value;
		}
	}
}
