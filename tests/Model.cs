using System;
using System.Collections.Specialized;
using System.IO;
using EldeRen.Builder;
using Xunit;

// The tests change the working folder, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EldeRen.Builder.Tests
{
	/// <summary>
	/// A copy of a sample model of example/ in a temporary folder, with the builder, the runtime
	/// stand-in and the templates put into its web folder, which becomes the working folder.
	/// </summary>
	internal sealed class Model : IDisposable
	{
		private static readonly string original = Directory.GetCurrentDirectory();
		public readonly string Root, Repo;
		public readonly ListDictionary Vars = new ListDictionary();

		public Model(string name)
		{
			string here = AppDomain.CurrentDomain.BaseDirectory;
			Repo = here;
			while (!Directory.Exists(Path.Combine(Repo, "example")))
				Repo = Path.GetDirectoryName(Repo.TrimEnd('/'));
			Root = Path.Combine(Path.GetTempPath(), "gxb" + Guid.NewGuid().ToString("N"));
			copy(Path.Combine(Repo, "example", name), Root);
			string web = Path.Combine(Root, "web");
			foreach (string file in Directory.GetFiles(here, "*.template"))
				File.Copy(file, Path.Combine(web, Path.GetFileName(file)));
			foreach (string file in new string[] { "GxBaseBuilder.dll", "EldeRen.Runtime.dll" })
				File.Copy(Path.Combine(here, file), Path.Combine(web, file));
			Directory.CreateDirectory(Path.Combine(web, "bin"));
			Directory.SetCurrentDirectory(web);
			GxBaseBuilder.CompileWithMSBuild = false;
			GxBaseBuilder.CompileWithMSBuildFromXML = false;
			Vars.Add("CSC", "mcs");
			Vars.Add("MSBUILD", Path.Combine(Repo, "stubs", "msbuild"));
		}

		public AssemblyBuilder Builder()
		{
			return new AssemblyBuilder(Vars, "model.info", 1, false);
		}

		/// <summary>
		/// Runs the action and returns what it wrote to the console.
		/// </summary>
		public static string Console(Action action)
		{
			TextWriter console = System.Console.Out;
			StringWriter output = new StringWriter();
			System.Console.SetOut(output);
			try
			{
				action();
			}
			finally
			{
				System.Console.SetOut(console);
			}
			return output.ToString();
		}

		private static void copy(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from))
				File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
			foreach (string folder in Directory.GetDirectories(from))
				copy(folder, Path.Combine(to, Path.GetFileName(folder)));
		}

		public void Dispose()
		{
			Directory.SetCurrentDirectory(original);
			// A folder that Mono created with a backslash in its name can stop the delete; it is left.
			try
			{
				Directory.Delete(Root, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
