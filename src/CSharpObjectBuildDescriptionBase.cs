/*
 * Base for C# build descriptions: it holds the platform builder, a call-info table and a list of
 * source/target file pairs. Subclasses such as the copy description queue pairs with addFileToCopy
 * and then process them with copyFiles inside their Make.
 */
namespace EldeRen.Builder
{
	using System.Collections;
	using System.IO;

	public abstract class CSharpObjectBuildDescriptionBase : ObjectBuildDescription
	{
		protected Hashtable objCalledInfoStore;
		protected ArrayList parms;
		protected CSharpPlatformBuilder platformBuilder;
		ArrayList filesToCopy = new ArrayList();
		public abstract bool Make(CalledObjectCollection sourcesToInclude, string appNameSpace, BuildType assemblyBuildType, string infoFileName);

		public CSharpObjectBuildDescriptionBase() { }
		
		public CSharpObjectBuildDescriptionBase(CSharpPlatformBuilder platformBuilder, ObjectReferenceType type)
			: this(new Hashtable(), platformBuilder, type)
		{
		}

		/// <summary>
		/// Serves instances made with the parameterless constructor by giving them a fresh
		/// call-info table and the builder; the builder must be a CSharpPlatformBuilder or the cast
		/// throws.
		/// </summary>
		public override void LoadPlatformInfo(PlatformBuilder platformBuilder, ObjectReferenceType refType)
		{
			this.objCalledInfoStore = new Hashtable();
			this.platformBuilder = (CSharpPlatformBuilder)platformBuilder;
			this.ReferenceType = refType;
		}

		public CSharpObjectBuildDescriptionBase(Hashtable objCalledInfoStore, CSharpPlatformBuilder platformBuilder, ObjectReferenceType type)
		{
			this.platformBuilder = platformBuilder;
			this.ReferenceType = type;
			this.objCalledInfoStore = objCalledInfoStore;
			this.parms = new ArrayList();
		}
		protected bool copyFiles()
		{
			ArrayList list = getFilesToCopy();
			for (int i = 0; i < list.Count; i++)
			{
				string fileFrom = ((string[])list[i])[0];
				string fileTo = ((string[])list[i])[1];
				// Pairs whose source and target are the same string are skipped, since File.Copy
				// cannot copy a file onto itself.
				if (fileFrom != fileTo)
				{
					string parentFolder = Directory.GetParent(fileTo).FullName;
					// File.Copy needs the target folder to exist, so it is created first.
					if (!Directory.Exists(parentFolder))
					{
						Directory.CreateDirectory(parentFolder);
					}
					platformBuilder.monitor.Msg(MessageType.Debug, "Copying: " + fileFrom + " to " + fileTo);
					// Existing targets are overwritten, and an exception from File.Copy ends the
					// loop and propagates, so a return of true means every pair was copied or
					// skipped.
					File.Copy(fileFrom, fileTo, true);
				}
			}
			return true;
		}

		public void addFileToCopy(string fileFrom, string fileTo)
		{
			filesToCopy.Add(new string[] { fileFrom, fileTo });
		}
		public ArrayList getFilesToCopy()
		{
			return filesToCopy;
		}
	}

}
