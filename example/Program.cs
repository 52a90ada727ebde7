using System;
using System.Collections.Specialized;
using System.IO;
using EldeRen.Builder;

namespace EldeRen.Builder.Example
{
	/// <summary>
	/// Does the host's part, in a model's web folder:
	///   java &lt;target&gt; &lt;package&gt;
	///   csharp &lt;info file&gt; &lt;target&gt; exe|dll [msbuild|xml]
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			// The host puts the builder, the runtime and the templates into the web folder.
			string here = AppDomain.CurrentDomain.BaseDirectory;
			foreach (string file in Directory.GetFiles(here, "*.template"))
				if (!File.Exists(Path.GetFileName(file)))
					File.Copy(file, Path.GetFileName(file));
			foreach (string file in new string[] { "GxBaseBuilder.dll", "EldeRen.Runtime.dll" })
				if (!File.Exists(file))
					File.Copy(Path.Combine(here, file), file);
			Directory.CreateDirectory("bin");
			if (args[0] == "java")
			{
				CompileSourcesFile.CreateFile(args[1], args[2]);
				return 0;
			}
			GxBaseBuilder.CompileWithMSBuild = args.Length > 4;
			GxBaseBuilder.CompileWithMSBuildFromXML = args.Length > 4 && args[4] == "xml";
			bool result = new AssemblyBuilder(new ListDictionary(), args[1], 1, false).Build(args[2], args[3]);
			Console.WriteLine("Build " + (result ? "succeeded" : "failed"));
			return result ? 0 : 1;
		}
	}
}
