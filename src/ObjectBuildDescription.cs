/*
 * Builds one object's build description from its parsed state file. Load walks each entry, setting
 * flags, type, id and GUID, and collects deduplicated ObjectReference items, resolving called
 * objects through ObjectNamesStore and MainInfoStore. Virtual hooks let platform subclasses change
 * naming and add handling: stateLineLoad runs per list entry, endStateLoad runs after the loop,
 * and classLetter, the name builders and needCurrentObjectReference can also be overridden.
 * SourceName, AssemblyName and AssemblyShortName all derive from the current name, so they reflect
 * whatever Load, LoadCommon or FullName set last.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using EldeRen.SpecFileReader;

namespace EldeRen.Builder
{
	/// <summary>
	/// Lets XmlSerializer handle CSharpObjectBuildDescription instances wherever this base type is
	/// declared.
	/// </summary>
	[XmlInclude(typeof(CSharpObjectBuildDescription))]
	public class ObjectBuildDescription
	{
		public static string TARGET_LIBRARY = "library", TARGET_EXE="exe";
		public static string SDK_TYPE_WEB = string.Empty;
		protected string name, controllerName;
		protected bool isTarget, isWebProc, force,
		isPostBuild;
		protected string callingStubName;
		protected ArrayList references;
		protected Dictionary<string, bool> msbuildImports;
		protected string targetType;
		protected string targetPlatform;
		public bool isWebGenerator;
		protected bool hasBC;
		protected bool hasGrpcAPI;
		private string objGuid;
		public bool wwsdInstance;
		public ObjectBuildDescription()
		{
			references = new ArrayList();
			msbuildImports = new Dictionary<string, bool>();
			callingStubName = "";
			isPostBuild = false;
			hasBC = false;
			hasGrpcAPI = false;
		}
		public bool IsDataProvider()
		{
			return !String.IsNullOrEmpty(ObjType) && ObjType == "mnproc";
		}
		/// <summary>
		/// LoadCommon sets TARGET_LIBRARY; in this class only the TargetType setter can make the
		/// type TARGET_EXE.
		/// </summary>
		public bool IsProcMainCommandLine()
		{
			return !String.IsNullOrEmpty(ObjType) && ObjType == "proc" && TargetType == TARGET_EXE;
		}
		public ObjectReferenceType ReferenceType
		{
			get;
			set;
		}
		public bool IsRedundancyProc
		{
			get;
			set;
		}
		public string ObjType
		{
			get;
			set;
		}
		/// <summary>
		/// An unset or empty GUID reads as the text of Guid.Empty, never null.
		/// </summary>
		public string ObjGuid
		{
			get
			{
				if (string.IsNullOrEmpty(objGuid))
				{
					return Guid.Empty.ToString();
				}
				return objGuid;
			}
			set
			{
				objGuid = value;
			}
		}
		public virtual void LoadPlatformInfo(PlatformBuilder platformBuilder, ObjectReferenceType refType)
		{

		}

		/// <summary>
		/// Passes no monitor and checkGenerate false, so catalog names are loaded without the
		/// generate filter.
		/// </summary>
		public bool Load(string objName, string path, ObjectNamesStore objNames, MainInfoStore mainInfo, BuildType assemblyBuildType, bool isWebGenerator, string staticPath)
		{
			return Load(objName, path, null, objNames, mainInfo, assemblyBuildType, isWebGenerator, false, staticPath);
		}

		/// <summary>
		/// Sets up a description without reading a state file: only the name and a library target
		/// type.
		/// </summary>
		public virtual void LoadCommon(string objName)
		{
			name = objName;
			targetType = ObjectBuildDescription.TARGET_LIBRARY;
		}

		/// <summary>
		/// Keeps going after an entry throws, so later entries still load, but then returns false.
		/// A missing or empty state file returns true with at most the self reference.
		/// </summary>
		public virtual bool Load(string objName, string path, AssemblyBuilderMonitor monitor, ObjectNamesStore objNames, MainInfoStore mains, BuildType assemblyBuildType, bool isWebGenerator, bool checkGenerate, string staticPath)
		{
			name = objName;
			bool result = true;
			string id = "", mainType = "";
			this.isWebGenerator = isWebGenerator;
			bool isBCRef = false;
			StateFileParser statePars = new StateFileParser();
			ArrayList parse = statePars.Parse(path);
			// Null means the file does not exist; an empty list is handled the same way.
			if (parse == null || parse.Count == 0)
			{
				if (monitor != null)
					monitor.Msg((int)MessageType.Debug, "State loader: Loading " + path + "...not found", 1, -1);
				name = objName;
				if (needCurrentObjectReference())
					addReference(References, new ObjectReference(name, ObjectReferenceType.InnerRef));
				return true;
			}
			if (monitor != null)
			{
				monitor.stateLoadCount = monitor.stateLoadCount + 1;
				monitor.Msg((int)MessageType.Debug, "State loader: Loading " + path + "...found", 1, -1);
			}
			foreach (object obj in parse)
			{
				ArrayList pred = obj as ArrayList;
				try
				{
					if (pred == null)
					{
						// Bare atoms are switches: each known one sets a flag, and unknown ones
						// are ignored.
						string s = obj as string;
						switch (s)
						{
							case "is_redundancy_proc_i.":
								IsRedundancyProc = true;
								break;
							case "use_office_i.":
								this.OfficeSupport = true;
								break;
							case "use_mail_i.":
								this.MailSupport = true;
								break;
							case "is_pdf_i.":
								this.PDFSupport = true;
								break;
							case "use_file_i.":
								this.FileSupport = true;
								break;
							case "is_searchable_i.":
								this.SearchableSupport = true;
								break;
							case "is_grpc_server_i.":
								this.hasGrpcAPI = true;
								break;
							case "is_grpc_client_support_i.":
								this.GrpcClientSupport = true;
								break;
							case "wwsdinstance.":
								this.wwsdInstance = true;
								break;
						}
					}
					else if ((string)pred[0] == "ij_svc_dependency(")
					{
						this.controllerName = (string)pred[1];
					}
					else if ((string)pred[0] == "ij_sd_svc_dependency(")
					{
						addReference(References, new ObjectReference((string)pred[1], ObjectReferenceType.InnerRef));
					}
					else if ((string)pred[0] == "ij_object_dependency(")
					{
						// id comes from an earlier current_obj_i entry. Until that entry is read,
						// id is empty, so only entries whose sixth item is empty match.
						if (id == (string)pred[5])
						{
							name = (string)pred[1];
							if (!Force && needCurrentObjectReference() && !wwsdInstance)
								addReference(References, new ObjectReference(name, ObjectReferenceType.InnerRef));
							ArrayList dependencies = (ArrayList)pred[4];
							// Starts at 1, so the first element of the dependency list is never
							// added as a reference.
							for (int i = 1; i < dependencies.Count; i++)
								addReference(References, new ObjectReference((string)dependencies[i], ObjectReferenceType.InnerRef));
						}
					}
					else if ((string)pred[0] == "current_obj_i(")
					{
						ObjType = (string)pred[2];
						id = (string)pred[3];
					}
					else if ((string)pred[0] == "current_guid(")
					{
						objGuid = (string)pred[1];
					}
					else if ((string)pred[0] == "is_webproc_i(")
					{
						isWebProc = true;
					}
					else if ((string)pred[0] == "ij_main_object(")
					{
						isTarget = true;
						mainType = (string)pred[5];
						// A seventh item of pwa adds four static files from staticPath as
						// post-build Copy references. Backslashes in the name become dots, so a
						// name x\y gives x.y.manifest.json and x.y.service-worker.js.
						if (pred.Count > 6 && (string)pred[6] == "pwa")
						{
							string objectName = name.Replace("\\", ".");
							addPostBuildReference(references, new ObjectReference(objectName + ".manifest.json", staticPath, ObjectReferenceType.Copy));
							addPostBuildReference(references, new ObjectReference("manifest.json", staticPath, ObjectReferenceType.Copy));
							addPostBuildReference(references, new ObjectReference(objectName + ".service-worker.js", staticPath, ObjectReferenceType.Copy));
							addPostBuildReference(references, new ObjectReference("service-worker.js", staticPath, ObjectReferenceType.Copy));
						}
					}
					else if (!Force && (string)pred[0] == "called_tree_i(")
					{
						string source;
						// Entries are skipped when Force is set. The class (fourth item) must map
						// to a non-main letter and the id (fifth item) must resolve to a catalog
						// name, or the call is ignored.
						string letter = classLetter((string)pred[3], false, isWebGenerator);
						if (letter.Length != 0)
						{
							string calledName = objNames.FindName(letter, (string)pred[4], monitor, checkGenerate);
							if (calledName.Length > 0)
							{
								// Calls to a main object other than web or trn get the main letter
								// prefixed, after any prefix that Utils.ParseName splits off. For
								// example, class 1 and name abc with an empty prefix give aabc.
								if (mains.IsMainObjectByClassId((string)pred[3], (string)pred[4]))
								{
									string mainClsName = mains.convertClsNumToClsName((string)pred[3]);
									if (mainClsName != "web" && mainClsName != "trn")
									{
										string objectPrefix, shortObjectNameOrg;
										Utils.ParseName(calledName, out objectPrefix, out shortObjectNameOrg);
										if (objectPrefix.Length > 0)
											source = objectPrefix + classLetter((string)pred[3], true, isWebGenerator) + shortObjectNameOrg;
										else
											source = classLetter((string)pred[3], true, isWebGenerator) + calledName;
									}
									else
										source = calledName;
								}
								else
									source = calledName;
								// Class 1000 marks a business component by default, adding the _bc
								// suffix and setting IsBC on the reference.
								isBCRef = isBusinessComponentReference((string)pred[3]);
								if (isBCRef)
									source += "_bc";
								addReference(References, new ObjectReference(source, ObjectReferenceType.InnerRef) { IsBC = isBCRef });
							}
						}
					}
					else if ((string)pred[0] == "upd_red_proc_i(")
					{
						// Lower-cased, unlike the other inner references.
						addReference(References, new ObjectReference(((string)pred[1]).ToLower(), ObjectReferenceType.InnerRef));
					}
					else if ((string)pred[0] == "has_silent_trn_i(")
					{
						// Marks the description as having a business component and references the
						// named object.
						hasBC = true;
						addReference(References, new ObjectReference((string)pred[1], ObjectReferenceType.InnerRef));
					}
					else if ((string)pred[0] == "use_external_object_i(")
					{
						string externObject = (string)pred[1];
						
						// Only external objects listed in MainInfoStore's package map become
						// references, carrying module and package name; unknown ones are dropped
						// silently.
						if (mains.ExternalObjectPackages.ContainsKey(externObject) )
						{
							KeyValuePair<string, string> externObjectPackage = mains.ExternalObjectPackages[externObject];
							addReference(References, new ObjectReference(externObjectPackage.Key, externObjectPackage.Value, ObjectReferenceType.ExternalPackage));
						}
					}
					else if ((string)pred[0] == "module_info_i(")
					{
						// Only the AssemblyName property produces a reference, naming an external
						// assembly.
						if (pred[2].Equals("AssemblyName"))
						{
							addReference(References, new ObjectReference((string)pred[3], ObjectReferenceType.ExternalAssembly));
						}
					}
					else if ((string)pred[0] == "pdf_lib_i(")
					{
						PdfLibrary = (string)pred[1];
					}
				}
				catch (Exception e)
				{
					// Rebuilds the entry as text for the error message: items are joined with
					// commas and closed with a parenthesis, so [foo(, a, b] prints as foo(a, b).
					string s;
					if (pred != null)
					{
						s = (string)pred[0];
						for (int i = 1; i < pred.Count - 1; i++)
							s = s + pred[i] + ", ";
						s = s + pred[pred.Count - 1] + ")";
					}
					else
						s = obj as string;
					if (monitor != null)
					{
						monitor.Msg(1, "Error processing '" + objName + "' state file [parsing '" + s + "']", 0, 0);
						monitor.Msg(1, "Exception: " + e.Message, 0, 0);
					}
					Console.WriteLine("Could not process " + objName + " successfully [parsing '" + s + "'].\n" + e.Message);
					result = false;
				}
				// Runs for every list entry, including ones whose handling threw, with ObjType as
				// set so far.
				if (pred != null)
					stateLineLoad(pred, ObjType, this);
			}
			// Called even when some entries failed; the missing-file path returns earlier and
			// skips this call.
			endStateLoad(path, ObjType, id, objNames, mains, mainType, assemblyBuildType);
			return result;
		}
		protected virtual void endStateLoad(string path, string objType, string id, ObjectNamesStore objNames, MainInfoStore mains, string mainType, BuildType assemblyBuildType)
		{

		}



		protected virtual string NormalizeTargetType(string targetType)
		{
			return targetType;
		}

		protected virtual void stateLineLoad(ArrayList pred, string objType, ObjectBuildDescription obd)
		{

		}

		/// <summary>
		/// Deduplicates through ArrayList.Contains, so it relies on ObjectReference equality. An
		/// equal reference already present is kept, and the new one is dropped along with its
		/// flags.
		/// </summary>
		protected void addReference(ArrayList references, ObjectReference reference)
		{
			if (!references.Contains(reference))
			{
				references.Add(reference);
			}
		}

		public void addReference(ObjectReference reference)
		{
			if (!references.Contains(reference))
			{
				references.Add(reference);
			}
		}

		/// <summary>
		/// The first conditionToExistence given for a target is kept; later calls for that target
		/// are ignored.
		/// </summary>
		public void AddMSBuildImport(string target, bool conditionToExistence=false)
		{
			if (!msbuildImports.ContainsKey(target))
				msbuildImports.Add(target, conditionToExistence);
		}

		/// <summary>
		/// Marks the reference as post-build but leaves its Force as it was, unlike the public
		/// overloads, which always set Force.
		/// </summary>
		protected void addPostBuildReference(ArrayList references, ObjectReference reference)
		{
			reference.IsPostBuild = true;
			addReference(references, reference);
		}

		public void addPostBuildReference(ObjectReference reference)
		{
			addPostBuildReference(reference, false);
		}

		public void addPostBuildReference(ObjectReference reference, bool force)
		{
			reference.IsPostBuild = true;
			reference.Force = force;
			addReference(reference);
		}
		protected virtual bool isBusinessComponentReference(string objClass)
		{
			return objClass.Equals("1000");
		}
		/// <summary>
		/// Maps a class given by name or number to a letter. Main letters serve as name prefixes,
		/// and non-main letters select the ObjectNamesStore catalog. Unknown classes give an empty
		/// string, which Load treats as nothing to resolve. For example, 0 gives n as a main (t for
		/// the web generator) and t otherwise.
		/// </summary>
		protected virtual string classLetter(string objClass, bool isMain, bool isWebGenerator)
		{
			if (isMain)
			{
				switch (objClass)
				{
					case "trn":
					case "0":
						return isWebGenerator ? "t" : "n";
					case "proc":
					case "1":
						return "a";
					case "rpt":
					case "2":
						return "o";
					case "web":
					case "13":
						return "h";
					case "scr":
					case "4":
						return "u";
					case "14":
						return ""; // no sdt na referencia
					case "33":
					case "mnproc":
						return string.Empty;
					case "42":
					case "svcgrp":
						return string.Empty;
				}
			}
			else
			{
				switch (objClass)
				{
					case "1000":
					case "trn":
					case "0":
						return "t";
					case "proc":
					case "1":
						return "p";
					case "rpt":
					case "2":
						return "r";
					case "web":
					case "13":
						return "h";
					case "scr":
					case "4":
						return "w";
					case "14":
						return ""; // no sdt na referencia
					case "33":
						return "c";
					case "42":
						return "q";
				}
			}
			return "";
		}

		public string FullName
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public string ControllerName
		{
			get
			{
				return controllerName;
			}
			set
			{
				controllerName = value;
			}
		}

		public bool IsTarget
		{
			get
			{
				return isTarget;
			}
			set
			{
				isTarget = value;
			}
		}
		public bool Force
		{
			get
			{
				return force;
			}
			set
			{
				force = value;
			}
		}

		[XmlArrayItem(Type = typeof(ObjectReference))]
		public ArrayList References
		{
			get
			{
				return references;
			}
		}

		[XmlIgnore]
		public Dictionary<string, bool> MSBuildImports
		{
			get
			{
				return msbuildImports;
			}
		}

		[XmlElement]
		public string SourceName
		{
			get
			{
				return buildSourceName(name);
			}
		}

		public string AssemblyName
		{
			get
			{
				return buildTargetName(name, targetType);
			}
		}

		public string AssemblyShortName
		{
			get
			{
				return buildTargetRelativeName(name);
			}
		}

		public string TargetPlatform
		{
			get
			{
				return targetPlatform;
			}
		}

		public string CallingStubName
		{
			get
			{
				return callingStubName;
			}
		}

		public bool HasBusinessComponent
		{
			get
			{
				return hasBC;
			}
		}

		/// <summary>
		/// The setter passes the value through NormalizeTargetType, so a subclass may store a
		/// different value than the one assigned.
		/// </summary>
		public string TargetType
		{
			get
			{
				return targetType;
			}
			set
			{
				targetType = NormalizeTargetType(value);
			}
		}

		public bool OfficeSupport { get; set; }
		public bool MailSupport { get; set; }
		public bool PDFSupport { get; set; }
		public bool FileSupport { get; set; }
		public bool SearchableSupport { get; set; }
		public bool GrpcClientSupport { get; set; }
		public string PdfLibrary { get; set; }

		/// <summary>
		/// These builders call Trim on name, so the name must be set before the computed names are
		/// read; a null name throws.
		/// </summary>
		protected virtual string buildTargetName(string name, string targetType)
		{
			return "assembly(" + name.Trim() + ")";
		}

		protected virtual string buildTargetRelativeName(string name)
		{
			return name.Trim();
		}

		protected virtual string buildSourceName(string name)
		{
			return "source(" + name.Trim() + ")";
		}

		protected virtual string buildStubName(string objType, string mainType, string name)
		{
			return "stub(" + name.Trim() + ")";
		}

		/// <summary>
		/// When true, Load adds an inner reference to the object itself, even when its state file
		/// is missing.
		/// </summary>
		public virtual bool needCurrentObjectReference()
		{
			return false;
		}
	}
}
