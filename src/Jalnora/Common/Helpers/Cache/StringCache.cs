/*
 * Returns one shared instance for equal strings. The runtime intern pool is tried first, then a
 * locked, bounded dictionary that maps each string to the first instance stored for it.
 */
using System;
using Jalnora.Common.Collections;

namespace Jalnora.Common.Helpers.Cache
{
	/// <summary>
	/// Utility functions to maximize memory usage efficiency when storing
	/// many instances of strings.
	/// </summary>
	public static class StringCache
	{
		private static readonly LRUDictionary<string, string> m_StringHistory;
		private static readonly int m_MaxCommonStrings;

		static StringCache()
		{
            m_MaxCommonStrings = DEFAULT_MAX_COMMON_STRINGS;
			// With a limit of zero or less no dictionary is built, and CacheRecentlyUsedString
			// hands back its input.
			if (m_MaxCommonStrings > 0)
			{
				m_StringHistory = new LRUDictionary<string, string>(m_MaxCommonStrings, StringComparer.Ordinal);
			}
		}

	    private static string CacheRecentlyUsedString(string strValue)
		{
			if (m_MaxCommonStrings > 0)
			{
				string cachedValue;
				lock (m_StringHistory)
				{
					if (!m_StringHistory.TryGetValue(strValue, out cachedValue))
					{
						cachedValue = strValue;
						m_StringHistory.Add(strValue, strValue);
						m_StringHistory.ShrinkTo(m_MaxCommonStrings, null, null);
					}
				}

				return cachedValue;
			}

			return strValue;
		}

		public static string Get(string value)
		{
			// IsInterned returns null when the string is not in the pool, and it throws on a null
			// value.
			return String.IsInterned(value) ?? CacheRecentlyUsedString(value);
		}
        private const int DEFAULT_MAX_COMMON_STRINGS = 100000;
    }
}
