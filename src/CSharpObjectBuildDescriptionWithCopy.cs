using System;
using System.Collections;
using System.IO;
namespace EldeRen.Builder
{
	/// <summary>
	/// Per-object record of call parameters, factory action and business-component flag. Every
	/// field stays null or false until it is set.
	/// </summary>
	public class ObjectCalledInfo
	{
		private System.Collections.ArrayList parms;
		private FactoryAction actionOnCall;
		private bool isBC;

		public ObjectCalledInfo()
		{
		}
		public System.Collections.ArrayList Parms
		{
			get
			{
				return parms;
			}
			set
			{
				parms = value;
			}
		}
		public FactoryAction ActionOnCall
		{
			get
			{
				return actionOnCall;
			}
			set
			{
				this.actionOnCall = value;
			}
		}
		public bool isBusinessComponent
		{
			get
			{
				return isBC;
			}
			set
			{
				this.isBC = value;
			}
		}

	}
	/// <summary>
	/// Read-only description of one parameter: its name, its type and its direction text, stored as
	/// given.
	/// </summary>
	public class ObjectParm
	{
		private string name;
		private string type;
		private string io;
		public ObjectParm(string name, string type, string IO)
		{
			this.name = name;
			this.type = type;
			this.io = IO;
		}

		public string Name
		{
			get { return name; }
		}

		public string Type
		{
			get { return type; }
		}

		public string IO
		{
			get { return io; }
		}
	}

	/// <summary>
	/// Copy-only description, the C# twin of JavaCopyObjectBuildDescription: its source is the
	/// trimmed name and its target is that name under targetPath.
	/// </summary>
	public class CSharpCopyObjectBuildDescription : CSharpObjectBuildDescriptionBase
	{
		private string targetPath;

		public CSharpCopyObjectBuildDescription(CSharpPlatformBuilder platformBuilder, ObjectReferenceType type, string targetPath) : base(platformBuilder, type)
		{
			this.targetPath = targetPath;
		}

		/// <summary>
		/// Reads no state file; it only records the name.
		/// </summary>
		public override bool Load(string objName, string path, AssemblyBuilderMonitor monitor, ObjectNamesStore objNames,
			MainInfoStore mains, BuildType assemblyBuildType, bool isWebGenerator, bool checkGenerate, string staticPath)
		{
			this.name = objName;
			return true;
		}

		protected override string buildTargetName(string name, string targetType)
		{
			return Path.Combine(targetPath, name.Trim());
		}

		protected override string buildSourceName(string name)
		{
			return name.Trim();
		}

		/// <summary>
		/// Copies the source to the target; a CopyIfExists whose source is missing copies nothing.
		/// </summary>
		public override bool Make(CalledObjectCollection sourcesToInclude, string appNameSpace, BuildType assemblyBuildType, string infoFileName)
		{
			if (ReferenceType != ObjectReferenceType.CopyIfExists || File.Exists(SourceName))
				addFileToCopy(SourceName, AssemblyName);
			return copyFiles();
		}
	}
}
