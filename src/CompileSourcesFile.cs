/*
 * Runs a Java build for one target by creating an AssemblyBuilder with the PACKAGE variable and a
 * reorganization flag and then calling Build; any exception is printed to the console instead of
 * being thrown.
 */
namespace EldeRen.Builder
{
	using System;
	using System.Collections.Specialized;

	public class CompileSourcesFile
	{
		public static void CreateFile(string target, string package)
		{
			ListDictionary varList = new ListDictionary();
            varList.Add("PACKAGE", package + ".");
            short generator = (short)GeneratorType.Java;
            bool isReorg = false;
            // The reorganization flag is set only when target is "reorganization", in any letter
            // case.
            if (target.ToLower().Equals("reorganization")) { isReorg = true; }
            AssemblyBuilder bld = null;
            try
            {
                bld = new AssemblyBuilder(varList, generator, 1, isReorg);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            if (bld != null)
            {
                try
                {
                    bld.Build(target, "exe");
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
		}
	}
}
