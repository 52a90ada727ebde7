using Jalnora.Common.Collections;

namespace EldeRen.Builder
{
	public static class CsprojBuilder
	{
		/// <summary>
		/// The content hash of each project or settings file written, keyed by file name.
		/// </summary>
		public static LRUDictionary<string, byte[]> ProjectHashes = new LRUDictionary<string, byte[]>(100, System.StringComparer.Ordinal);
	}
}
