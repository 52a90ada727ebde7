/*
 * Build descriptions for Java objects. A copy description only records its name, points its target
 * at targetPath plus the trimmed name, and does nothing in Make. The full description passes Root
 * objects on to base.Load and turns each ij_object_dependency state line into Leaf references and
 * entries in the builder's CursorClases table. When state loading ends, it adds an InnerRef and a
 * stub name for main objects, and its Make writes the collected .java sources to
 * CompileSources.txt.
 */
using System;
using System.Collections;
using System.IO;

namespace EldeRen.Builder
{
	public abstract class JavaObjectBuildDescriptionBase : ObjectBuildDescription
	{
		protected JavaPlatformBuilder platformBuilder;

		public JavaObjectBuildDescriptionBase(JavaPlatformBuilder platformBuilder, ObjectReferenceType type) : this(platformBuilder, type, true)
		{
		}

		public JavaObjectBuildDescriptionBase(JavaPlatformBuilder platformBuilder, ObjectReferenceType type, bool isTarget)
		{
			this.platformBuilder = platformBuilder;
			this.ReferenceType = type;
			this.isTarget = false;
		}

		public abstract bool Make(CalledObjectCollection sourcesToInclude);

	}

	public class JavaCopyObjectBuildDescription : JavaObjectBuildDescriptionBase
	{
		
		private string targetPath;

		public JavaCopyObjectBuildDescription(JavaPlatformBuilder platformBuilder, ObjectReferenceType type, string targetPath) : base(platformBuilder, type)
		{
			this.targetPath = targetPath;
		}

		public override bool Load(string objName, string path, AssemblyBuilderMonitor monitor, ObjectNamesStore objNames,
			MainInfoStore mains, BuildType assemblyBuildType, bool isWebGenerator, bool checkGenerate, string staticPath)
		{
			this.name = objName;
			this.isTarget = false;
			this.callingStubName = "";
			this.isWebGenerator = isWebGenerator;
			return true;
		}

		protected override string buildTargetName(string name, string targetType)
		{
			// targetPath is joined by plain concatenation, so it needs its own trailing separator.
			return targetPath + name.Trim();
        }

		protected override string buildSourceName(string name) {
			return name.Trim(); 
		}

		/// <summary>
		/// Nothing is copied or compiled here; the call always succeeds.
		/// </summary>
		public override bool Make(CalledObjectCollection sourcesToInclude)
		{
			return true;
		}
		public override bool needCurrentObjectReference()
		{
			return true;
		}
	}

	public class JavaObjectBuildDescription : JavaObjectBuildDescriptionBase
	{
		private string package;
		private string compilePath;
		private short modelNo;
		private short generatorNo;

		public JavaObjectBuildDescription(JavaPlatformBuilder platformBuilder, ObjectReferenceType type) : base(platformBuilder, type)
		{
			this.package = platformBuilder.package;
			this.compilePath = platformBuilder.compilePath;
			this.modelNo = platformBuilder.modelNo;
			this.generatorNo = platformBuilder.generatorNo;
		}

		public override bool Load(string objName, string path, AssemblyBuilderMonitor monitor, ObjectNamesStore objNames,
				MainInfoStore mains, BuildType assemblyBuildType, bool isWebGenerator, bool checkGenerate, string staticPath)
		{	
			this.name = objName;
			// Only a Root description goes on to base.Load; every other type just keeps the name
			// and succeeds.
			return this.ReferenceType != ObjectReferenceType.Root ||
					base.Load(objName, path, monitor, objNames, mains, assemblyBuildType, isWebGenerator, checkGenerate, staticPath);
		}

		public override bool Make(CalledObjectCollection sourcesToInclude)
		{
			IEnumerator enumerator = sourcesToInclude.GetEnumerator();
			ArrayList resultSources = new ArrayList();
			enumerator.Reset();
			while (enumerator.MoveNext())
			{
				string sourceName = ((CalledObject)enumerator.Current).SourceName;
				// Only .java sources are listed, and GxFullTextSearchReindexer.java is always left
				// out.
				if (sourceName.EndsWith(@".java") && !sourceName.EndsWith(@"GxFullTextSearchReindexer.java"))
				{
					// The extension is cut, dots become slashes, and the extension is put back:
					// "app.pmain.java" gives "app/pmain.java".
					sourceName = sourceName.Substring(0, sourceName.Length - 5).Replace('.', '/') + ".java";
					resultSources.Add(sourceName);
				}
			}
			// The file is created in the current directory and replaced on each call.
			using (TextWriter tw = File.CreateText("CompileSources.txt"))
			{
				foreach (String source in resultSources)
				{
					tw.WriteLine(source);
				}
			}
			return true;
		}

		protected override void endStateLoad(string path, string objType, string id, ObjectNamesStore objNames, MainInfoStore mains,
				string mainType, BuildType assemblyBuildType)
		{
			try
			{
				this.isTarget = false;
				bool isMain = mains.IsMainObjectByTypeId(objType, id);
				// Only main objects that are not web or trn types and that have a main type get
				// the class reference.
				if (isMain && (objType != "web" && objType != "trn" && !String.IsNullOrEmpty(mainType)))
				{
					string classRelativePath;
					if (name.Contains("\\"))
					{
						int pathIndex = name.LastIndexOf("\\");
						// The character right after the last backslash is dropped, so "mod\pmain"
						// gives "mod\main"; without a backslash the first character goes, so
						// "pmain" gives "main".
						classRelativePath = name.Substring(0, pathIndex + 1) + name.Substring(pathIndex + 2);
					}
					else
					{
						classRelativePath = name.Substring(1);
					}
					addReference(this.references, new ObjectReference(classRelativePath, ObjectReferenceType.InnerRef));
				}
				this.callingStubName = isMain ? this.buildStubName(objType, mainType, this.name) : "";
			}
			catch
			{
				// Any failure is replaced by this exception naming path, and the original
				// exception is not kept.
				throw new System.Exception("Failed to load" + path + ".");
			}
		}

		protected override void stateLineLoad(System.Collections.ArrayList pred, string objType, ObjectBuildDescription obd)
		{
			if ((string)pred[0] == "ij_object_dependency(")
			{
				// Elements 2 to 4 of the predicate are file lists. List 2 is used only when either
				// distributed-execution flag is set, and the first entry of each list is skipped.
				for (int i = 2; i <= 4; i++)
				{
						if(i !=2 || platformBuilder.distributedExecution || platformBuilder.distributedExecutionWIN)
					{
						ArrayList fileList = (ArrayList)pred[i];
						for (int j = 1; j < fileList.Count; j++)
							addReference(this.references, new ObjectReference((string)fileList[j], ObjectReferenceType.Leaf));
					}

				}
				if (platformBuilder.isWebApp || platformBuilder.distributedExecution)
				{
                    // The key is the object name plus "_impl.java" when list 3 holds that name
                    // with "_impl", and plus ".java" otherwise, so "pcust" gives "pcust_impl.java"
                    // or "pcust.java"; the value is list 2 as a whole.
                    if (((ArrayList)pred[3]).Contains(pred[1] + "_impl"))
                    {
						platformBuilder.CursorClases[pred[1] + "_impl" + ".java"] = (ArrayList)pred[2];
					}
					else
					{
						platformBuilder.CursorClases[pred[1] + ".java"] = (ArrayList)pred[2];
					}
				}	
			}
		}

		protected override string buildTargetName(string name, string targetType)
		{
			return package + name.Trim() + ".class";
		}

		protected override string buildSourceName(string name)
		{
			return package + name.Trim() + ".java"; 
		}

		protected override string buildStubName(string objType, string mainType, string name)
		{
			// Web and trn objects and HTTP mains get an empty stub name. Otherwise the first
			// character of name is replaced by the result of classLetter, with the package in
			// front.
			return (objType != "web" && objType != "trn" && mainType != "HTTP") ? package + classLetter(objType, true, this.isWebGenerator) + name.Substring(1) + ".java" : "";
		}
		public override bool needCurrentObjectReference()
		{
			return true;
		}
	}
}
