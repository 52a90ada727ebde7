namespace EldeRen.Builder
{
	public static class Utils
	{
		/// <summary>
		/// Splits a full name at its last separator, '\' or the '-' of file names; the path keeps the
		/// separator, so "a\b\x" gives "a\b\" and "x", and a name without one gives "" and the name.
		/// </summary>
		public static void ParseName(string fullName, out string path, out string name)
		{
			int last = fullName.LastIndexOfAny(new char[] { '\\', '-' });
			path = fullName.Substring(0, last + 1);
			name = fullName.Substring(last + 1);
		}
	}
}
