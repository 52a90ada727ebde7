/*
 * Builds C# targets of the csharp model through the AssemblyBuilder that Model.Builder returns,
 * then checks what the build left in the current folder: the response file, the call factory, the
 * compiled output and the copied static files. Each test works inside its own Model, and some
 * append clauses to a state file or overwrite a source first. The run helper starts a compiled
 * program under mono so that its printed result can be compared.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace EldeRen.Builder.Tests
{
	public class CSharpBuildTests
	{
		/// <summary>
		/// Reads all of standard output before the process is disposed and trims it, so the result
		/// is exactly what the program printed.
		/// </summary>
		internal static string run(string exe)
		{
			ProcessStartInfo start = new ProcessStartInfo("mono", exe) { UseShellExecute = false, RedirectStandardOutput = true };
			using (Process process = Process.Start(start))
				return process.StandardOutput.ReadToEnd().Trim();
		}

		[Fact]
		public void ExeBuildWritesTheResponseFileAndCompilesAProgramThatRuns()
		{
			using (Model model = new Model("csharp"))
			{
				bool result = false;
				// The lambda assigns result so that Build's return value can be checked after the
				// console text is captured; the plan message names the root.
				Assert.Contains("** Build plan for amain", Model.Console(() => result = model.Builder().Build("amain", "exe")));
				Assert.True(result);
				string[] rsp = File.ReadAllLines("amain.rsp");
				// The first three lines are the target kind, the builder reference and the output
				// path; the sources follow in no fixed order, hence the sort before comparing.
				Assert.Equal(new string[] { "/target:exe", "/r:GxBaseBuilder.dll", @"/out:bin\amain.exe" }, rsp.Take(3));
				Assert.Equal(new string[] { "amain.cs", "pcalca.cs", "pcalcb.cs" }, rsp.Skip(3).OrderBy(line => line));
				// b = 1 + 1 = 2 and c = 2 * 2 = 4, so the program prints "amain: 2 4 pcalcb".
				Assert.Equal("amain: 2 4 pcalcb", run("bin/amain.exe"));
			}
		}

		[Fact]
		public void DllBuildWritesACallFactoryAndCompilesALibrary()
		{
			using (Model model = new Model("csharp"))
			{
				Assert.True(model.Builder().Build("amain", "dll"));
				string factory = File.ReadAllText("amain_CallFactory.cs");
				Assert.Equal(3, Regex.Matches(factory, "CompileAndExecute_").Count);
				// The factory method keeps pcalca's out and ref parameters after the context and
				// method name.
				Assert.Contains("CompileAndExecute_pcalca( IGxContext context, string methodName ,  int a, out int b, ref int c )", factory);
				// A dll build sets the root's target type after Load, so the output is a library.
				Assert.Contains(@"/out:bin\amain.dll", File.ReadAllLines("amain.rsp"));
				Assert.True(File.Exists("bin/amain.dll"));
			}
		}

		[Fact]
		public void WebObjectCopiesItsStaticFilesAfterTheBuild()
		{
			using (Model model = new Model("csharp"))
			{
				// Static files are copied as post-build references, which Build loads and makes
				// only after the root's Make.
				Assert.True(model.Builder().Build("hweb", "exe"));
				Assert.True(File.Exists("static/hweb.js"));
				Assert.True(File.Exists("static/ucdir/uc.js"));
				Assert.True(File.Exists("static/ucdir/sub/ucsub.js"));
				// Files in subfolders are copied while manifest.json is expected not to be.
				Assert.False(File.Exists("static/manifest.json"));
			}
		}

		[Fact]
		public void AStateEntryThatThrowsIsLoggedAndTheBuildGoesOn()
		{
			using (Model model = new Model("csharp"))
			{
				File.AppendAllText("../state/state12_1_pcalca.ari", "ij_object_dependency(pcalca, [x], [y], [pcalcb, [w]], 2).\n");
				bool result = false;
				// The appended clause makes processing pcalca's state throw; the message is logged
				// and Build still returns true.
				Assert.Contains("Could not process pcalca", Model.Console(() => result = model.Builder().Build("amain", "exe")));
				Assert.True(result);
			}
		}

		[Fact]
		public void CompileErrorFailsTheBuildAndShowsTheCompilerOutput()
		{
			using (Model model = new Model("csharp"))
			{
				// pcalcb has no state file, which is not an error: its source is still compiled.
				File.WriteAllText("pcalcb.cs", "namespace Acme { public class pcalcb { } ");
				// Starting at true proves that Build itself set the result to false.
				bool result = true;
				string output = Model.Console(() => result = model.Builder().Build("amain", "exe"));
				Assert.False(result);
				Assert.Contains("Compilation failed", output);
				Assert.Contains("pcalcb.cs", File.ReadAllLines("amain.rsp"));
			}
		}
	}
}
