/*
 * Java platform builder: it holds the settings that Java build descriptions read, hands each build
 * to the description's own Make, and creates a full description for Root and Target objects and a
 * copy description otherwise. At build start it adds an InnerRef for every state file whose main
 * is in the last call tree, and a Leaf reference for each extra class. getMainCallTree must fill
 * the call-tree lines before isInMainCallTree reads them, and addObjectToCompile calls them in
 * that order.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;

namespace EldeRen.Builder
{
	public class JavaPlatformBuilder : PlatformBuilder
	{
		internal override string Extension   
		{
			get { return ".java"; }
		}
		/// <summary>
		/// Maps a Java file name to its dependency list; JavaObjectBuildDescription.stateLineLoad
		/// fills it in web-app or distributed builds.
		/// </summary>
		public System.Collections.Hashtable CursorClases = new System.Collections.Hashtable();

		/// <summary>
		/// This is a relative name, so it is looked up in the current directory.
		/// </summary>
		protected const string MAIN_CALLTREE_FILE = "LastCallTree.info";
	
		public short generatorNo;
		public short modelNo;
		public bool isWebApp;
		public string destinationPath;
		public string staticPath;
		public string compilePath;
		public string helpPath;
		public bool distributedExecution;
		public bool isJakartaEE;
		public bool distributedExecutionWIN;
		public string webStaticFiles;
		public string webStaticFilesTry;
		public string additionalClasses;
		public string additionalFiles;
		public string package;
		public AssemblyBuilderMonitor monitor;
		public string strSynchronize;
		public bool forceCopy;
		private string[] callTreeElements;

		public JavaPlatformBuilder(short generatorNo, short modelNo, string destinationPath, string staticPath, 
				string helpPath, bool distributedExecution, bool isJakartaEE, bool distributedExecutionWIN, string webStaticFiles, 
				string webStaticFilesTry, string additionalClasses, string additionalFiles, string compilePath, bool isReorg, 
				ListDictionary vars, AssemblyBuilderMonitor monitor) : base(vars)
		{
			this.generatorNo = generatorNo;
			this.modelNo = modelNo;
			// Web-app mode holds only for the Java generator outside reorganization.
			this.isWebApp = generatorNo == (short) GeneratorType.Java && !isReorg;
			this.destinationPath = destinationPath;
			this.staticPath = staticPath;
			this.helpPath = helpPath;
			this.distributedExecution = distributedExecution;
			this.isJakartaEE = isJakartaEE;
			this.distributedExecutionWIN = distributedExecutionWIN;
			this.webStaticFiles = webStaticFiles;
			this.webStaticFilesTry = webStaticFilesTry;
			this.additionalClasses = additionalClasses;
			this.additionalFiles = additionalFiles;
			this.compilePath = compilePath;
			this.monitor = monitor;
			this.package = getenv("PACKAGE");
		}

		public override bool Make(ObjectBuildDescription target, CalledObjectCollection sourcesToInclude, string appNameSpace)
		{
			// The target must be a Java description or the cast throws; appNameSpace is not passed
			// on.
			return ((JavaObjectBuildDescriptionBase)target).Make(sourcesToInclude);
		}

		public override ObjectBuildDescription GetNewObjectBuildDescription(ObjectReferenceType type, object arguments)
		{
			// Root and Target get a full description; any other type gets a copy description whose
			// target path is arguments, which must be a string or null or the cast throws.
			if (type == ObjectReferenceType.Root || type == ObjectReferenceType.Target)
				return new JavaObjectBuildDescription(this, type);
			else
				return new JavaCopyObjectBuildDescription(this, type, (string) arguments);
		}

		public override void StartBuild(ObjectBuildDescription obd, MainInfoStore mainInfo, bool isReorg)
		{
			base.StartBuild(obd, mainInfo, isReorg);
			obd.Force = false;
			addObjectToCompile(obd, mainInfo, isReorg);
            // additionalClasses is a ';' list with empty entries dropped, so "a;;b" gives Leaf
            // references a and b.
            foreach (string classAdd in additionalClasses.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                obd.addReference(new ObjectReference(classAdd, ObjectReferenceType.Leaf));
            }
		}

		public void addObjectToCompile(ObjectBuildDescription obd, MainInfoStore mainInfo, bool isReorg)
		{
			this.getMainCallTree(isReorg);
			string mainName;
			// With compilePath "C:\kb\web\", generator 15 and model 2, the prefix is
			// "C:\kb\web\..\state\state15_2_".
			string fileName = this.compilePath + @"..\state\state" + generatorNo + "_" + modelNo + "_";
			// Where GetFiles joins folder and file with '/', the name is read with backslashes.
			foreach (string stateFile in Array.ConvertAll(Directory.GetFiles(this.compilePath + @"..\state", "*.ari"), f => f.Replace('/', '\\')))
			{
				if (stateFile.Contains(fileName)){
						// The prefix and ".ari" are cut, so "...state15_2_mod.pmain.ari" gives
						// "mod.pmain", the dotted form that buildInfoPath writes.
						mainName = stateFile.Remove(stateFile.LastIndexOf(".ari")).Replace(fileName, "");
					if (isInMainCallTree(mainName, mainInfo))
					{
						obd.addReference(new ObjectReference(mainName, null, ObjectReferenceType.InnerRef, true));
					}
				}
			}
		}

		public override void EndBuild(ObjectBuildDescription obd)
		{
			base.EndBuild(obd);
		}

		private void getMainCallTree(bool isReorg)
		{
			// Without the file, or during reorganization, the list is empty and no state file
			// counts as a main.
			if (File.Exists(MAIN_CALLTREE_FILE) && !isReorg)
			{
				callTreeElements = File.ReadAllLines(MAIN_CALLTREE_FILE);
			}else
			{
                callTreeElements = new string[]{};
			}
		}

		private bool isInMainCallTree(string compileFile, MainInfoStore mainInfo)
		{
			string fileName;
            foreach (var file in callTreeElements)
            {
                if (file.Length == 0)
                    continue;
                // Each line is dotted and read case-insensitively: "Mod.PMain" is looked up as
                // "mod\pmain". It matches if that main's name with dots equals compileFile, or if
                // compileFile equals the lowercased line.
                fileName = mainInfo.GetMainName(file.Replace(".",@"\").ToLower());
                if (fileName != null && fileName.Replace(@"\",".").Equals(compileFile))
                    return true;
                else
                    if (compileFile.Equals(file.ToLower()))
                    return true;
                // Service files also match when, with "sdsvc_" removed, they contain the
                // lowercased line, so "sdsvc_orders" matches "Orders".
                if (compileFile.StartsWith("sdsvc") || compileFile.Contains(".sdsvc_"))
                {
                    if (compileFile.Replace("sdsvc_", "").Contains(file.ToLower()))
                        return true;
                }
            }
            return false;
        }

        internal override string buildInfoPath(string statePath, short generatorNo, short modelNo, string name)
        {
			// Backslashes in name become dots, so "mod\pmain" with generator 15 and model 2 gives
			// "state15_2_mod.pmain.ari" under statePath.
			return statePath + "state" + generatorNo.ToString() + "_" + modelNo.ToString() + "_" + name.Replace('\\', '.') + ".ari";
        }
    }
}
