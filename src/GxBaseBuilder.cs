using System.Collections.Generic;
using System.IO;

namespace EldeRen.Builder
{
	/// <summary>
	/// Settings shared by the whole build: the MSBuild flags that the host sets and the properties
	/// of the last info file read.
	/// </summary>
	public static class GxBaseBuilder
	{
		public static bool CompileWithMSBuild;
		public static bool CompileWithMSBuildFromXML;
		public static Dictionary<string, string> properties;

		/// <summary>
		/// True when source was written after target.
		/// </summary>
		public static bool checkTime(string target, string source)
		{
			return File.GetLastWriteTime(source) > File.GetLastWriteTime(target);
		}
	}
}
