using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;

namespace EldeRen.Builder
{
	/// <summary>
	/// C# platform builder: gives the C# descriptions, hands Make on to them and runs the compiler on
	/// the response file or, with MSBuild, on the project file.
	/// </summary>
	public class CSharpPlatformBuilder : PlatformBuilder
	{
		internal override string Extension
		{
			get { return ".cs"; }
		}

		public bool isNetCore;
		public bool isWebApp;
		public string staticPath;
		public AssemblyBuilderMonitor monitor;
		public Dictionary<string, string> bldConfigOptions;
		internal BuildType buildType;
		private string infoFileName;
		/// <summary>
		/// The call information of every object of the build, shared by all its descriptions.
		/// </summary>
		private Hashtable objCalledInfoStore = new Hashtable();

		public CSharpPlatformBuilder(short generatorNo, string staticPath, string infoFileName, Dictionary<string, string> bldConfigOptions,
				bool isReorg, ListDictionary vars, AssemblyBuilderMonitor monitor) : base(vars)
		{
			this.isNetCore = generatorNo == CSharpObjectBuildDescription.NetCoreGeneratorNo;
			this.isWebApp = !isReorg;
			this.staticPath = staticPath;
			this.infoFileName = infoFileName;
			this.bldConfigOptions = bldConfigOptions;
			this.monitor = monitor;
		}

		public override ObjectBuildDescription GetNewObjectBuildDescription(ObjectReferenceType type, object arguments)
		{
			// Every type other than Root and Target is a copy, and arguments is then its target folder.
			if (type == ObjectReferenceType.Root || type == ObjectReferenceType.Target)
				return new CSharpObjectBuildDescription(objCalledInfoStore, this, type);
			else
				return new CSharpCopyObjectBuildDescription(this, type, (string)arguments);
		}

		public override bool Make(ObjectBuildDescription target, CalledObjectCollection sourcesToInclude, string appNameSpace)
		{
			return ((CSharpObjectBuildDescriptionBase)target).Make(sourcesToInclude, appNameSpace, buildType, infoFileName);
		}

		public void CopyFolder(string Src, string Dst, ObjectBuildDescription obd)
		{
			CopyFolder(Src, Dst, obd, "*.*", staticPath);
		}

		/// <summary>
		/// Runs CSC on the object's response file, or with MSBuild the MSBUILD variable on its project
		/// file, in the current folder; the output goes to the monitor.
		/// </summary>
		public bool Compile(string fullName)
		{
			string output;
			string fileName = CSharpBuilderHelper.FullnameToFilename(fullName);
			string wd = Directory.GetCurrentDirectory();
			int exitCode;
			if (GxBaseBuilder.CompileWithMSBuild)
			{
				string project = Path.Combine(Path.Combine(CSharpBuilderHelper.BUILD_DIR, fileName), CSharpBuilderHelper.CsprojFullName(fullName));
				exitCode = exec(getenv("MSBUILD", "msbuild"), "\"" + project + "\"", wd, out output);
			}
			else
				exitCode = exec(getenv("CSC", "csc"), "@" + fileName + ".rsp", wd, out output);
			monitor.Msg(1, output, 0, 0);
			return exitCode == 0;
		}
	}
}
