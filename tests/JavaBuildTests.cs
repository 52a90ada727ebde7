/*
 * Tests CompileSourcesFile.CreateFile on the java model: the compile helper runs it with package
 * com.acme, fails on any exception in the captured output and returns the lines of
 * CompileSources.txt sorted, since their order is not fixed. The cases cover the list for amain, a
 * reorganization target, and which mains of LastCallTree.info join the list.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace EldeRen.Builder.Tests
{
	public class JavaBuildTests
	{
		private static string[] compile(string target)
		{
			string output = Model.Console(() => CompileSourcesFile.CreateFile(target, "com.acme"));
			Assert.DoesNotContain("Exception", output);
			return File.ReadAllLines("CompileSources.txt").OrderBy(line => line).ToArray();
		}

		[Fact]
		public void CreateFileListsTheTargetItsFilesItsCallsAndTheMainsOfTheCallTree()
		{
			using (new Model("java"))
			{
				// Each line is the package path com/acme followed by the object's name and .java.
				Assert.Equal(new string[] { "com/acme/amain.java", "com/acme/amainutil.java", "com/acme/bmain.java",
					"com/acme/main.java", "com/acme/pcalla.java", "com/acme/pcallb.java" }, compile("amain"));
			}
		}

		[Fact]
		public void ReorganizationAddsNoMainAndATargetWithoutStateGivesItsOwnLine()
		{
			using (new Model("java"))
			{
				// REORGANIZATION has no state file, yet it still gets its own line and no mains
				// are added.
				Assert.Equal(new string[] { "com/acme/REORGANIZATION.java" }, compile("REORGANIZATION"));
			}
		}

		[Fact]
		public void MainsMatchTheCallTreeByMappedNamePlainNameOrServiceName()
		{
			using (new Model("java"))
			{
				// XObj matches through the pgm_main_i mapping to xmain, YMain by its plain name in
				// lower case, and zsvc by the service name sdsvc_zsvc.
				File.WriteAllLines("LastCallTree.info", new string[] { "XObj", "YMain", "zsvc" });
				File.AppendAllText(@"../state/MM1.ari", "pgm_main_i(proc, 7, xobj, [15, xmain]).\n");
				// Empty state files make each candidate exist; wmain is not in the call tree, so
				// it is left out.
				foreach (string main in new string[] { "xmain", "ymain", "sdsvc_zsvc", "wmain" })
					File.WriteAllText("../state/state15_1_" + main + ".ari", "");
				string[] lines = compile("amain");
				Assert.Contains("com/acme/xmain.java", lines);
				Assert.Contains("com/acme/ymain.java", lines);
				Assert.Contains("com/acme/sdsvc_zsvc.java", lines);
				Assert.DoesNotContain("com/acme/wmain.java", lines);
				// bmain, listed in the first test, drops out once LastCallTree.info holds only
				// these three names.
				Assert.DoesNotContain("com/acme/bmain.java", lines);
			}
		}
	}
}
