using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;

namespace EldeRen.Builder
{
	/// <summary>
	/// Builds one target: loads its state and the state of every object it calls, makes it with the
	/// platform builder and then copies the post-build files.
	/// </summary>
	public class AssemblyBuilder
	{
		public MainInfoStore mainInfo;
		public short generatorNo;
		private short modelNo;
		private bool isReorg;
		private string statePath, staticPath = "", appNamespace = "";
		private PlatformBuilder platformBuilder;
		private AssemblyBuilderMonitor monitor;
		private ObjectNamesStore objNames;
		private BuildType buildType = BuildType.EXE;
		/// <summary>
		/// Descriptions loaded as targets, keyed by object name, so each state file is read once.
		/// </summary>
		private Dictionary<string, StateCacheItem> stateCache = new Dictionary<string, StateCacheItem>();

		/// <summary>
		/// A Java build with empty paths, every option off and compile path "", so the state folder
		/// is "..\state\".
		/// </summary>
		public AssemblyBuilder(ListDictionary vars, short generatorNo, short modelNo, bool isReorg)
		{
			monitor = new AssemblyBuilderMonitor(1);
			platformBuilder = new JavaPlatformBuilder(generatorNo, modelNo, "", "", "", false, false, false, "", "", "", "", "", isReorg, vars, monitor);
			init(generatorNo, modelNo, "", isReorg);
		}

		/// <summary>
		/// Reads the info file, one Name=Value a line, into GxBaseBuilder.properties. Generator and
		/// Model give the numbers, Namespace and StaticPath their values, and the other names are
		/// build options. Generator 15 builds Java, any other C#.
		/// </summary>
		public AssemblyBuilder(ListDictionary vars, string infoFileName, int messageLevel, bool isReorg)
		{
			GxBaseBuilder.properties = new Dictionary<string, string>();
			foreach (string line in File.ReadAllLines(infoFileName))
			{
				int equals = line.IndexOf('=');
				if (equals > 0)
					GxBaseBuilder.properties[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
			}
			short generator = short.Parse(GxBaseBuilder.properties["Generator"]);
			short model = short.Parse(GxBaseBuilder.properties["Model"]);
			appNamespace = property("Namespace");
			staticPath = property("StaticPath");
			monitor = new AssemblyBuilderMonitor(messageLevel);
			if (generator == (short)GeneratorType.Java)
				platformBuilder = new JavaPlatformBuilder(generator, model, "", staticPath, "", false, false, false, "", "", "", "", "", isReorg, vars, monitor);
			else
				platformBuilder = new CSharpPlatformBuilder(generator, staticPath, infoFileName, GxBaseBuilder.properties, isReorg, vars, monitor);
			init(generator, model, "", isReorg);
		}

		private static string property(string name)
		{
			string value;
			return GxBaseBuilder.properties.TryGetValue(name, out value) ? value : "";
		}

		private void init(short generatorNo, short modelNo, string compilePath, bool isReorg)
		{
			this.generatorNo = generatorNo;
			this.modelNo = modelNo;
			this.isReorg = isReorg;
			statePath = compilePath + @"..\state\";
			mainInfo = new MainInfoStore(modelNo, statePath, generatorNo);
			objNames = new ObjectNamesStore(modelNo, generatorNo);
		}

		/// <summary>
		/// Builds the target as "exe" or "dll" and returns the result of its Make.
		/// </summary>
		public bool Build(string target, string buildType)
		{
			this.buildType = buildType.Equals("dll", StringComparison.OrdinalIgnoreCase) ? BuildType.DLL : BuildType.EXE;
			if (platformBuilder is CSharpPlatformBuilder)
				((CSharpPlatformBuilder)platformBuilder).buildType = this.buildType;
			ObjectBuildDescription root = platformBuilder.GetNewObjectBuildDescription(ObjectReferenceType.Root);
			// StartBuild clears Force, which Load reads.
			platformBuilder.StartBuild(root, mainInfo, isReorg);
			load(root, target);
			// Load sets the target type of the object itself; a "dll" build makes a library of it.
			if (this.buildType == BuildType.DLL)
				root.TargetType = buildType;
			CalledObjectCollection sourcesToInclude = new CalledObjectCollection();
			ArrayList postBuild = new ArrayList();
			include(root, sourcesToInclude, postBuild);
			monitor.MsgBuildPlan(root, sourcesToInclude, platformBuilder);
			bool result = platformBuilder.Make(root, sourcesToInclude, appNamespace);
			foreach (ObjectReference reference in postBuild)
			{
				ObjectBuildDescription copy = platformBuilder.GetNewObjectBuildDescription(reference.Type, reference.Arguments);
				load(copy, reference.Reference);
				platformBuilder.Make(copy, new CalledObjectCollection(), appNamespace);
			}
			platformBuilder.EndBuild(root);
			return result;
		}

		/// <summary>
		/// Adds the source of the root and, following InnerRef references, of every object it calls,
		/// each once; Leaf references are added and not followed. The external references of called
		/// objects join the root's, and post-build references are kept aside.
		/// </summary>
		private void include(ObjectBuildDescription root, CalledObjectCollection sourcesToInclude, ArrayList postBuild)
		{
			sourcesToInclude[root.FullName] = new CalledObject(root.SourceName, root.FullName);
			sourcesToInclude.Support(root);
			Queue<ObjectBuildDescription> pending = new Queue<ObjectBuildDescription>();
			pending.Enqueue(root);
			while (pending.Count > 0)
			{
				ObjectBuildDescription obd = pending.Dequeue();
				foreach (ObjectReference reference in new ArrayList(obd.References))
				{
					if (reference.IsPostBuild)
					{
						if (!postBuild.Contains(reference))
							postBuild.Add(reference);
					}
					else if (reference.Type == ObjectReferenceType.InnerRef || reference.Type == ObjectReferenceType.Leaf)
					{
						ObjectBuildDescription called;
						if (reference.Type == ObjectReferenceType.InnerRef)
							called = LoadObject(reference.Reference);
						else
						{
							called = platformBuilder.GetNewObjectBuildDescription(ObjectReferenceType.Target);
							called.LoadCommon(reference.Reference);
						}
						if (!sourcesToInclude.Contains(called.FullName))
						{
							sourcesToInclude[called.FullName] = new CalledObject(called.SourceName, called.FullName);
							sourcesToInclude.Support(called);
							if (reference.Type == ObjectReferenceType.InnerRef)
								pending.Enqueue(called);
						}
					}
					else if (obd != root && (reference.Type == ObjectReferenceType.ExternalAssembly || reference.Type == ObjectReferenceType.ExternalPackage))
						root.addReference(reference);
				}
			}
		}

		/// <summary>
		/// Loads an object as a Target, once per builder; the name may end with the platform's
		/// extension.
		/// </summary>
		public ObjectBuildDescription LoadObject(string name)
		{
			if (name.EndsWith(platformBuilder.Extension))
				name = name.Substring(0, name.Length - platformBuilder.Extension.Length);
			StateCacheItem item;
			if (!stateCache.TryGetValue(name, out item))
			{
				item = new StateCacheItem(DateTime.Now, platformBuilder.GetNewObjectBuildDescription(ObjectReferenceType.Target));
				load(item.State, name);
				stateCache[name] = item;
			}
			item.LastHit = DateTime.Now;
			return item.State;
		}

		private void load(ObjectBuildDescription obd, string name)
		{
			obd.LoadCommon(name);
			obd.Load(name, platformBuilder.buildInfoPath(statePath, generatorNo, modelNo, name), monitor, objNames, mainInfo, buildType, !isReorg, false, staticPath);
		}
	}
}
