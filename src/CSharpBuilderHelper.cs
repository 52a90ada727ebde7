/*
 * Builds .csproj and file names from object full names: Utils.ParseName splits the trimmed name
 * into path and name, and the path separators become dots; file names map back by turning hyphens
 * into backslashes.
 */
namespace EldeRen.Builder
{
	using System;

	public class CSharpBuilderHelper
	{
		public static string CsprojFullName(ObjectBuildDescription obj)
		{
			return FullnameToFilename(obj.FullName) + ".csproj";
		}

		public static string CsprojFullName(string objFullName)
		{
			return FullnameToFilename(objFullName) + ".csproj";
		}
		
		public static string FullnameToFilename(string fullName)
		{
			string path;
			string name;
			Utils.ParseName(fullName.Trim(), out path, out name);

			// Doubled backslashes are replaced first so each pair becomes one dot: "a\\b" gives
			// "a.b", not "a..b".
			path = path.Replace(@"\\", ".");
			path = path.Replace(@"\", ".");
			return path + name;
		}

		public static string FilenameToFullname(string fileName)
		{
			string path;
			string name;
			Utils.ParseName(fileName.Trim(), out path, out name);
			path = path.Replace('-', '\\');
			return path + name;
		}

		internal static string BUILD_DIR = @".\..\build";

	}
}
