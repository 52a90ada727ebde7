/*
 * Describes how one object is built into a C# assembly and produces the files that build needs.
 * endStateLoad and stateLineLoad read the object's loaded state: its parameters, stub name, target
 * type and files to copy after the build. They also record an ObjectCalledInfo in the hashtable
 * objCalledInfoStore, which the description shares with its builder. Make then either writes an
 * MSBuild .csproj from a template and compiles it, or writes a compiler .rsp response file and
 * compiles from that. For DLL builds Make first writes a _CallFactory.cs source whose wrapper
 * methods are generated from those stored call infos, so the load methods must run before Make.
 * Project and config files are rewritten only when their new text hashes differently from the file
 * on disk.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace EldeRen.Builder
{
	/// <summary>
	/// C# flavour of an object build description; the base class holds the shared state used here,
	/// such as name, parms, references, platformBuilder and objCalledInfoStore.
	/// </summary>
	public class CSharpObjectBuildDescription :CSharpObjectBuildDescriptionBase
	{
    /// <summary>
    /// Compared as a string with the "Generator" property in Make and as a number with
    /// ab.generatorNo in BuildProjectReference; a match adds the gRPC service sources and the
    /// OutputItemType element of project references.
    /// </summary>
    internal const int NetCoreGeneratorNo = 41;

  	public CSharpObjectBuildDescription() : base()
    {
    }

    public CSharpObjectBuildDescription(Hashtable objCalledInfoStore, CSharpPlatformBuilder platformBuilder, ObjectReferenceType type)
      : base( objCalledInfoStore, platformBuilder, type)
    {
    }

    /// <summary>
    /// Runs once an object's state has been read: it sets isTarget, callingStubName and targetType,
    /// and stores the object's ObjectCalledInfo. Any exception inside is replaced by a generic one
    /// carrying only the path.
    /// </summary>
    protected override void endStateLoad(string path, string objType, string id, ObjectNamesStore objNames, MainInfoStore mains, string mainType , BuildType assemblyBuildType )
    {
      try
      {
        bool isMain = mains.IsMainObjectByTypeId(objType, id);
        bool isBC = false;
        // Main objects and "web"/"trn" objects start as targets; the "_bc" and redundancy checks
        // below run afterwards so that they can switch the flag back off.
        if (isMain || objType == "web" || objType == "trn")
        {
          isTarget = true;
        }
        // With a mainType the stub comes from buildStubName, which drops the first character of
        // the file part, e.g. name "aorder" gives "order.cs"; without one it is buildSourceName,
        // giving "aorder.cs".
        if (HasStub(isMain, objType))
        {
          if (!string.IsNullOrEmpty(mainType))
          {
            callingStubName = buildStubName( objType, mainType, name );
          }
          else
          {
            callingStubName = buildSourceName(name);
          }
        }
        else
        {
          // Set to empty rather than left null, so the Trim further down and the length checks in
          // AddOtherBuildOptions always have a string to work on.
          callingStubName = string.Empty;
        }
        // A name ending in "_bc" marks a business component, which is recorded on the call info
        // and is never a target.
        if ( name.EndsWith("_bc")) // Should not use BC suffix
        {
          isTarget = false;
          isBC = true;
        }
        if (IsRedundancyProc)
        {
          isTarget = false;
        }

        // CLINE and CUTILITY mains become executables, and CUTILITY ones are also forced to x86.
        // An INTERNAL main proc or rpt built for NetCore becomes an executable only when it is not
        // a web proc. Everything else is a library.
        if (isMain && (mainType == "CLINE" || mainType == "CUTILITY"))
        {
          targetType = TARGET_EXE;
          if (mainType == "CUTILITY")
            targetPlatform = "x86";

        }
        else if ( isMain &&  mainType == "INTERNAL" &&  platformBuilder.isNetCore &&
                 (objType == "proc" || objType == "rpt") && !isWebProc)
        {
          targetType = TARGET_EXE;
        }
        else
        {
          targetType = TARGET_LIBRARY;
        }
        

        // The store is keyed by FullName, and an existing entry is reused so that every key
        // pointing to it sees the same object; ActionOnCall is reset to the default on each load.
        ObjectCalledInfo called = (ObjectCalledInfo) objCalledInfoStore[FullName];
        if (called == null)
        {
          called = new ObjectCalledInfo();
          objCalledInfoStore[FullName] = called;
        }
        called.ActionOnCall = FactoryAction.CompileAndExecute;
        
        // HTTP mains and web/trn objects are compiled but not executed, so buildCallFactory gives
        // them a Compile_ wrapper with no parameters.
        if ((isMain && mainType == "HTTP") || objType == "web" || objType == "trn")
        {
          called.ActionOnCall = FactoryAction.CompileOnly;
        }
        called.Parms = parms;
        called.isBusinessComponent = isBC;

        // The same info is also stored under the stub name without its last three characters, e.g.
        // "order.cs" becomes key "order".
        if ( callingStubName.Trim().Length > 0)
        {
          objCalledInfoStore[callingStubName.Substring(0, callingStubName.Length -3)] = called; // Strip .cs extension and add key
        }
      }
      catch (Exception)
      {
        throw new Exception("Failed to load" + path + ".");
      }
    }

    /// <summary>
    /// A stub exists only for main objects whose type is not "web", "trn" or "svcgrp".
    /// </summary>
    private bool HasStub( bool isMain, string objType)
    {
      return isMain && objType != "web" && objType != "trn" && objType != "svcgrp";
    }

    /// <summary>
    /// Called for each loaded predicate, with pred[0] holding its head text. For "obj_parms_i(",
    /// pred[1] lists the parameter declarations and pred[2] lists matching type entries. Element 0
    /// of both is skipped.
    /// </summary>
    protected override void stateLineLoad( ArrayList pred, string objType , ObjectBuildDescription obd)
    {
      if ( (string)pred[0] == "obj_parms_i(" &&
       pred.Count > 1 )
      {
        ArrayList names = (ArrayList) pred[1];
        ArrayList gxTypes = (ArrayList) pred[2];
        // The loop starts at 1, so a list holding only element 0 adds nothing.
        if ( names.Count > 1 )
        {

          for (int i=1; i<names.Count; i++)
          {
            // Each entry is split at its first space, type first, with the IO kind taken from the
            // third item of the matching type entry; e.g. "int count" with "inout" yields Name
            // "count", Type "int", IO "ref".
            string parm = (string) names[i];
            parms.Add( new ObjectParm( parm.Substring( parm.IndexOf(" ") + 1), // Name
                                       parm.Substring( 0, parm.IndexOf(" ")), // Type
                                       gxToCsharpIO( (string) ((ArrayList) gxTypes[i])[2]))); // IO
          }
        }
      }
      // For web apps, non-"_bc" transactions and web panels have their client files copied to the
      // static path after the build. The object's own .js must exist (Copy); the manifest and
      // service-worker files are copied only if present.
      if (platformBuilder.isWebApp)
      {
        if (objType.Equals("trn") || objType.Equals("web"))
        {
          if (!name.EndsWith("_bc"))
          {

            addPostBuildReference(references, new ObjectReference(name + ".js", platformBuilder.staticPath, ObjectReferenceType.Copy));
            addPostBuildReference(references, new ObjectReference(name + ".manifest.json", platformBuilder.staticPath, ObjectReferenceType.CopyIfExists));
            addPostBuildReference(references, new ObjectReference("manifest.json", platformBuilder.staticPath, ObjectReferenceType.CopyIfExists));
            addPostBuildReference(references, new ObjectReference(name + ".service-worker.js", platformBuilder.staticPath, ObjectReferenceType.CopyIfExists));
            addPostBuildReference(references, new ObjectReference("service-worker.js", platformBuilder.staticPath, ObjectReferenceType.CopyIfExists));
          }
        }
      }

      // A user control directory is copied below the static path, joined with a backslash; this is
      // skipped when the static path is empty or ".".
      if ((string)pred[0] == "ij_usercontrol_directory_i(" && !string.IsNullOrEmpty(platformBuilder.staticPath) && platformBuilder.staticPath != ".")
      {
        string directoryPath = (string)pred[1];
        platformBuilder.CopyFolder(directoryPath, platformBuilder.staticPath + "\\" + directoryPath, obd);
      }

    }

    /// <summary>
    /// Maps the IO kind to the C# modifier written in generated signatures: "out" stays "out",
    /// "inout" becomes "ref", and anything else becomes empty (passed by value).
    /// </summary>
    string gxToCsharpIO( string gxIO)
    {
      if ( gxIO == "out")
        return "out";
      else if (gxIO == "inout")
        return "ref";
      else
        return "";
    }

    protected override string buildTargetName(string name, string targetType)
    {
      string fileName = CSharpBuilderHelper.FullnameToFilename(name.Trim());
      if (targetType == TARGET_EXE)
        return "bin\\" + fileName + ".exe";
      else
        return "bin\\" + fileName + ".dll";
    }
    protected override string buildTargetRelativeName(string name)
    {
      return CSharpBuilderHelper.FullnameToFilename(name.Trim());
    }

    protected override string buildSourceName(string name)
    {
      return name.Trim() + ".cs";
    }

    /// <summary>
    /// Strips the first character of the name part and keeps any directory prefix from ParseName,
    /// then appends ".cs".
    /// </summary>
    protected override string buildStubName( string objType, string mainType, string name )
    {
      string dir, nameNoDir;
      Utils.ParseName( name, out dir, out nameNoDir);
      if ( dir.Length > 0)
        return dir + nameNoDir.Substring(1) + ".cs";
      else
        return name.Substring(1) + ".cs";
    }

    /// <summary>
    /// Returns whether compilation succeeded. DLL builds regenerate the call factory; other build
    /// types delete any leftover factory source, and a failed delete is ignored. The MSBuild branch
    /// writes a project that references "&lt;appNameSpace&gt;.Common". The other branch writes an
    /// .rsp file and compiles from it.
    /// </summary>
    public override bool Make( CalledObjectCollection sourcesToInclude, string appNameSpace, BuildType assemblyBuildType, string infoFileName)
    {
      if ( assemblyBuildType == BuildType.DLL )
      {
        buildCallFactory( this, sourcesToInclude, appNameSpace, assemblyBuildType, infoFileName); // To do not build CallFactory for selfcontained
      }
      else
      {
        // Or else remove possible previously left callFactory
        try { File.Delete(FullName + "_CallFactory.cs"); } catch { };
      }
      if ( GxBaseBuilder.CompileWithMSBuild)
      {
        // A fresh AssemblyBuilder is passed to BuildCSproj, whose package and project-reference
        // helpers read its mainInfo and generatorNo.
        AssemblyBuilder ab = new AssemblyBuilder(new ListDictionary(), infoFileName, 0, false);
        
        // This first project is written before the gRPC sources are added to sourcesToInclude
        // below, so only the "_grpc" project gets them.
        BuildCSproj(ab, this, sourcesToInclude, $"{appNameSpace}.Common");
        
        if (!String.IsNullOrEmpty(ObjType) && ObjType.Equals("svcgrp"))
        {
          // This service files will only be considered for grpc services
          if ( hasGrpcAPI)
          {
            if (GxBaseBuilder.properties != null && GxBaseBuilder.properties.ContainsKey("Generator"))
            {
              if (GxBaseBuilder.properties["Generator"].Equals(NetCoreGeneratorNo.ToString()))
              {
                // Add mandatory files required for NetCore + gRPC service to compile properly
                string fileNameRoot = AssemblyShortName.ToLower().Replace(".", "\\");
                // The file root is the lower-cased short assembly name with dots turned into
                // backslashes, e.g. "App.Svc" gives "app\svc_grpc_service" and "app\svc_startup".
                string grpcServiceRelativePath = fileNameRoot + "_grpc_service";
                sourcesToInclude[grpcServiceRelativePath] = new CalledObject(grpcServiceRelativePath + ".cs", grpcServiceRelativePath);
                string startupRelativePath = fileNameRoot + "_startup";
                sourcesToInclude[startupRelativePath] = new CalledObject(startupRelativePath + ".cs", startupRelativePath);
                // A second project with the "_grpc" suffix is written from CsSvc.template into its
                // own build directory.
                BuildCSproj(ab, this, sourcesToInclude, $"{appNameSpace}.Common", false, "CsSvc.template", "_grpc");
              }
            }
          }
        }

        // The project is compiled here only when CompileWithMSBuildFromXML is set; otherwise
        // writing the project counts as success.
        return !GxBaseBuilder.CompileWithMSBuildFromXML || platformBuilder.Compile(FullName);
      }
      else
      {
        BuildRSP(this, sourcesToInclude);
      
        return platformBuilder.Compile( FullName);
      }
    }
    /// <summary>
    /// Writes "&lt;FullName&gt;_CallFactory.cs" holding an internal ObjectFactory class with one
    /// static wrapper per included source. Make calls it only for DLL builds. Afterwards the file
    /// itself is added to sourcesToInclude so that it compiles into the same assembly.
    /// </summary>
    void buildCallFactory( ObjectBuildDescription obj, CalledObjectCollection sourcesToInclude,  
                          string appNameSpace, BuildType assemblyBuildType, string infoFileName)
    {
      StreamWriter sw = new StreamWriter( obj.FullName + "_CallFactory.cs" , false);

      sw.WriteLine( "using System;");
      sw.WriteLine( "using System.IO;");
      sw.WriteLine( "using EldeRen.Builder;");
      if (appNameSpace.Trim().Length > 0)
        sw.WriteLine("using " + appNameSpace + ";");
      sw.WriteLine( "using EldeRen.Metadata;");
      sw.WriteLine( "using EldeRen.Http;");
      sw.WriteLine( "using EldeRen.Http.Client;");
      sw.WriteLine( "using EldeRen.Http.Server;");
      sw.WriteLine( "using EldeRen.Application;");
      sw.WriteLine( "using EldeRen.Data.ADO;");
      sw.WriteLine( "using EldeRen.Utils;");
      sw.WriteLine( "using EldeRen.XML;");

      sw.WriteLine( "using System.Runtime.Remoting;");
      sw.WriteLine( "using System.Runtime.Remoting.Channels;");
      sw.WriteLine( "using System.Runtime.Remoting.Channels.Http;");

      sw.WriteLine( "internal class ObjectFactory {");

      bool needsConfigure = false;

      foreach ( CalledObject co in sourcesToInclude)
      {
        // The object's own source is looked up by FullName, matching the key endStateLoad stored;
        // other sources use their class name.
        string key = co.ClassName;
        if (co.SourceName == obj.SourceName)
        {
          key = obj.FullName;
        }
        // A source with no stored info still gets a CompileAndExecute_ wrapper with no parameters,
        // and factoryCall leaves its body empty.
        ObjectCalledInfo info	= (ObjectCalledInfo) objCalledInfoStore[key];
        ArrayList parms = null;
      if (info != null)
        {
          parms = info.Parms;
        }

        if (info != null && info.ActionOnCall == FactoryAction.CompileOnly)
        {
          sw.Write("   public static void Compile_" + key + "( IGxContext context)");
          needsConfigure = true;
        }
        else
        {
          // Parameters follow methodName as ", IO Type Name", e.g. ", ref int count"; a by-value
          // parameter has an empty IO, giving an extra space.
          sw.Write("   public static void CompileAndExecute_" + key + "( IGxContext context, string methodName ");
          if ( parms != null)
          {
            foreach( ObjectParm p in parms)
            {
              sw.Write( ", " + p.IO + " " + p.Type + " " + p.Name);
            }
          }
          sw.WriteLine( " )");
          // Every wrapper sets this flag, so configure() is emitted whenever at least one source
          // is included in a DLL build.
          needsConfigure = true;
        }
        sw.WriteLine("   {");
        factoryCall(sw, key, info, appNameSpace, assemblyBuildType, infoFileName);
        sw.WriteLine("   }");
      }

      // The generated configure() registers a remoting client for RemotableBuilder only if none is
      // registered yet, using BuildClient.config when that file exists and an HTTP channel
      // otherwise.
      if (needsConfigure && assemblyBuildType == BuildType.DLL)
      {
        sw.WriteLine("   static void configure()");
        sw.WriteLine("   {");
        sw.WriteLine("      if ( RemotingConfiguration.IsWellKnownClientType( \"EldeRen.Builder.RemotableBuilder\", \"GxBaseBuilder\") == null) ");
        sw.WriteLine("      {");
        sw.WriteLine("         if (File.Exists( \"BuildClient.config\"))");
        sw.WriteLine("            RemotingConfiguration.Configure(\"BuildClient.config\");");
        sw.WriteLine("         else");
        sw.WriteLine("         {");
        sw.WriteLine("            ChannelServices.RegisterChannel(new HttpChannel());");
        sw.WriteLine("            RemotingConfiguration.RegisterWellKnownClientType( new WellKnownClientTypeEntry(typeof(EldeRen.Builder.RemotableBuilder), \"http://localhost:8989/RemotableBuilder.rem\"));");
        sw.WriteLine("         }");
        sw.WriteLine("      }");
        sw.WriteLine("   }");
      }
      sw.WriteLine("}");
      sw.Close();

      // The key is FullName plus "_CallFactory", and the class name is empty.
      sourcesToInclude[obj.FullName + "_CallFactory"] = new CalledObject( obj.FullName + "_CallFactory.cs", "");
    }

    /// <summary>
    /// Writes a wrapper body. For DLL builds it calls configure() and asks RemotableBuilder to
    /// build the object from infoFileName. For CompileAndExecute it then runs the object through
    /// ClassLoader.Execute with the arguments boxed in an array. Other build types call the
    /// object's execute method directly.
    /// </summary>
    void factoryCall( StreamWriter sw, string objName, ObjectCalledInfo objInfo,              
                      string appNameSpace, BuildType assemblyBuildType, string infoFileName)
    {
      if ( objInfo == null)
        return;

      ArrayList parms = objInfo.Parms;
      if (assemblyBuildType == BuildType.DLL)
      {
        sw.WriteLine("      configure();");
        sw.WriteLine("      new RemotableBuilder().Build( \"" + infoFileName + "\", \"" + objName + "\", \"dll\", 0 );");
        if ( objInfo.ActionOnCall == FactoryAction.CompileAndExecute)
        {
          // Out parameters are unassigned at this point, so a literal default takes their place;
          // e.g. (a int in, b string out) gives "new object[] {a,\"\"}".
          sw.Write("      object[] parms = new object[] {");
          if ( parms != null)
          {
            for ( int i=0; i<parms.Count; i++)
            {
              ObjectParm p = (ObjectParm) parms[i];
              if ( p.IO == "out")
                sw.Write( defaultValue( p.Type));
              else
                sw.Write( p.Name);
              if ( ( i+1) < parms.Count)
                sw.Write( ",");
            }
          }
          sw.WriteLine(" };");
          sw.WriteLine( "      ClassLoader.Execute(\"" + objName + "\", \"" + 
            appNameSpace + "." + objName + "\", new Object[] {context}, methodName, parms);");
          // After execution, out and ref values are cast back from the array, e.g. "b =
          // (string)(parms[1]);".
          if ( parms != null)
          {
            for ( int i=0; i<parms.Count; i++)
            {
              ObjectParm p = (ObjectParm) parms[i];
              if ( p.IO == "out" || p.IO == "ref")
                sw.WriteLine("      " + p.Name + " = (" + p.Type + ")(parms[" + i.ToString() + "]);");
            }
          }
        }
      }
      else
      {
        if ( objInfo.ActionOnCall == FactoryAction.CompileAndExecute)
        {
          // Here the modifiers are passed through, e.g. "new obj(context).execute( ref count );".
          sw.Write("      new " + objName + "(context).execute(" );
          if ( parms != null)
          {
            for ( int i=0; i<parms.Count; i++)
            {
              ObjectParm p = (ObjectParm) parms[i];
              sw.Write( p.IO + " " +  p.Name);
              if ( ( i+1) < parms.Count)
                sw.Write( ",");
            }
          }
          sw.WriteLine(" );");
        }
      }
    }

    /// <summary>
    /// Literal default for an out argument: "0" for the listed numeric types, an empty string
    /// literal for string, "false" for bool and "null" for any other type name.
    /// </summary>
    private string defaultValue( string type)
    {
      switch( type)
      {
      case "short":
      case "int":
      case "long":
      case "double":
      case "decimal":
        return "0";
      case "string":
        return "\"\"";
      case "bool":
        return "false";
      default:
        return "null";
      }
    }

    void BuildRSP( ObjectBuildDescription obj, CalledObjectCollection sourcesToInclude)
    {
      StreamWriter sw = new StreamWriter( CSharpBuilderHelper.FullnameToFilename(obj.FullName) + ".rsp" , false);
      AddCompileOptions(obj, sw);

      AddOtherBuildOptions(obj, sourcesToInclude);

      AddExternalReferences(obj, sw);

      sw.WriteLine("/r:GxBaseBuilder.dll");

      sw.WriteLine( "/out:" + obj.AssemblyName);

      if (!String.IsNullOrEmpty(obj.TargetPlatform))
      {
          sw.WriteLine( "/platform:" + obj.TargetPlatform);
      }
      
      foreach ( CalledObject co in sourcesToInclude)
      {
        string relativeSourceName = co.SourceName.Trim(); // Relative path is sourceName and sources are fully qualified now
        if ( relativeSourceName.Length > 0)
        {
          sw.WriteLine(relativeSourceName);
        }
      }
      
      sw.Close();
    }

    /// <summary>
    /// Rebuilds a project from the .bld files kept next to each listed rsp. This happens only when
    /// the project is missing or when checkTime reports it against the first .bld. Nothing happens
    /// for a null or empty list.
    /// </summary>
    public void BuildCSProjFromRsp(AssemblyBuilder ab, string appNamespace, ObjectBuildDescription obj, List<string> rspList, bool isReor = false)
    {
      string csprojFile = CSharpBuilderHelper.CsprojFullName(obj);
      
      if (rspList != null && rspList.Count > 0)
      {
        if ( !File.Exists(csprojFile) || 
            GxBaseBuilder.checkTime(csprojFile, $"{new FileInfo(rspList.First()).FullName}.bld") ) // First bld is used to get the folder name)
        {       
            CalledObjectCollection sourcesToInclude = new CalledObjectCollection();
            foreach (string rsp in rspList)
            {
                string bldFile = $"{rsp}.bld";
                if (File.Exists(bldFile))
                {
                    string[] lines = File.ReadAllLines(bldFile);
                    foreach (string line in lines)
                    {
                        // Each ".cs" line becomes a source, and the references of the object
                        // loaded from it are merged into obj.
                        if (line.EndsWith(".cs"))
                        {
                            ArrayList objReferences = ab.LoadObject(line).References;
                            foreach (ObjectReference reference in objReferences)
                            {
                                obj.addReference(reference);
                            }
                            sourcesToInclude[line] = new CalledObject(line, line);
                        }
                        else if (line.EndsWith(".dll"))
                        {
                            // A "/r:" line keeps only the file name after its last slash or
                            // backslash, e.g. "/r:bin\Foo.dll" gives "Foo.dll". A plain ".dll"
                            // line is added as it is, and any other option starting with "/" is
                            // ignored.
                            if (line.StartsWith("/r:"))
                            {
                                int lastIndex = Math.Max(line.LastIndexOf('/'), line.LastIndexOf('\\'));
                                if (lastIndex >= 0)
                                {
                                    obj.addReference(new ObjectReference(line.Substring(lastIndex + 1), ObjectReferenceType.ExternalAssembly));
                                }
                            }
                            else if (!line.StartsWith("/")) //Ignore resource options
                            {
                                obj.addReference(new ObjectReference(line, ObjectReferenceType.ExternalAssembly));
                            }
                        }
                    }
                }
            }
            // Add SDT Dependency
            foreach (string objItem in ab.mainInfo.SDTExternalObjectPackages)
            {
                KeyValuePair<string, string> package = ab.mainInfo.ExternalObjectPackages[objItem];
                obj.addReference(new ObjectReference(package.Key, package.Value, ObjectReferenceType.ExternalPackage));
            }
            if (!isReor) // In main project that is being built, add sdts and extensions (previously they were copied from _stdbuild) #54732
            {
                // The import is conditional, so it is skipped when the targets file does not
                // exist.
                obj.AddMSBuildImport(@"..\..\web\" + appNamespace + ".Common.sdts.targets", true); 
            }
            // An empty common assembly means this project gets no common project reference.
            BuildCSproj(ab, obj, sourcesToInclude, string.Empty, isReor);
        }
      }
    }

    /// <summary>
    /// Writes the three service config files into "&lt;BUILD_DIR&gt;/&lt;project&gt;_grpc", with
    /// launchsettings.json placed in its Properties subfolder.
    /// </summary>
    public void BuildConfigFile(string projectName)
    {
        writeConfigFile(projectName, "launchsettings.json", "launch.template", "_grpc", "Properties");
        writeConfigFile(projectName, "appsettings.json", "appsettings.template", "_grpc", "");
        writeConfigFile(projectName, "appsettings.Development.json", "appdev.template", "_grpc", "");
    }

    /// <summary>
    /// Fills {ServiceName} with projectName plus suffix, creates the target folder if needed, and
    /// writes the file only when its content would change.
    /// </summary>
    public void writeConfigFile(string projectName, string configFileName, string templateName, string suffix, string subDir)
    {

        string content = File.ReadAllText(templateName);
        content = content.Replace("{ServiceName}", projectName + suffix);

        string buildDir = Path.Combine(CSharpBuilderHelper.BUILD_DIR, projectName + suffix);
        if (!string.IsNullOrEmpty(subDir))
        {
            buildDir = Path.Combine(buildDir, subDir);
        }

        string configFile = Path.Combine(buildDir, configFileName);

        if (!Directory.Exists(buildDir))
        {
            Directory.CreateDirectory(buildDir);
        }

        if (!FilesAreEqual_Hash(new FileInfo(configFile), content))
        {
            File.WriteAllText(configFile, content);
        }
    }

    /// <summary>
    /// gRPC client modules use CsCli.template, which has the per-protobuffer lines; otherwise the
    /// default template is used. Neither case uses a suffix or project references.
    /// </summary>
    public void BuildCSprojModule(AssemblyBuilder ab, ObjectBuildDescription obj, CalledObjectCollection sourcesToInclude, string commonAssembly, bool hasGrpc, CalledObjectCollection protobuffers)
    {
        if (hasGrpc)
        {
            BuildCSprojTpl(ab, obj, sourcesToInclude, commonAssembly, null, false, "CsCli.template", "", protobuffers);
        }
        else
        {
            BuildCSprojTpl(ab, obj, sourcesToInclude, commonAssembly, null, false, "CSProj.template", "", null);
        }
    }

    public void BuildCSproj(AssemblyBuilder ab, ObjectBuildDescription obj, CalledObjectCollection sourcesToInclude, string commonAssembly, bool isReor = false, string template = "", string suffix = "")
    {
        BuildCSprojTpl(ab, obj, sourcesToInclude, commonAssembly, null, isReor, template, suffix, null);
    }

    /// <summary>
    /// Fills a project template by plain text replacement of placeholders and writes
    /// "&lt;BUILD_DIR&gt;/&lt;name+suffix&gt;/&lt;csproj&gt;" only when the result differs. An
    /// empty templateName falls back to CSProj.template.
    /// </summary>
    public void BuildCSprojTpl(AssemblyBuilder ab, ObjectBuildDescription obj, CalledObjectCollection sourcesToInclude, string commonAssembly, string[] projectReferences, bool isReor = false, string templateName = "", string suffix = "", CalledObjectCollection protobuffers = null)
    {
        if (string.IsNullOrEmpty(templateName))
        {
            templateName = "CSProj.template";
        }

        // Runs before the compile list is built so that the assembly-info, stub and controller
        // sources it adds are included.
        AddOtherBuildOptions(obj, sourcesToInclude);

        string extReferences = GetCsprojExternalReferences(obj, isReor);
        string extPackageReferences = GetCsprojExternalPackageReferences(ab, obj, isReor);

        // Each non-empty source name becomes a Compile item under $(WebDirectory).
        var templateCompile = "\t\t<Compile Include = \"$(WebDirectory)\\{0}\" />";
        StringBuilder compileList = new StringBuilder();
        foreach (CalledObject co in sourcesToInclude)
        {
            string sourceName = co.SourceName.Trim();
            if (sourceName.Length > 0)
            {
                compileList.AppendLine(string.Format(templateCompile, sourceName));
            }
        }
        string template = File.ReadAllText(templateName);
        template = template.Replace("{Guid}", "{" + obj.ObjGuid + "}");
        template = template.Replace("{CompileItems}", compileList.ToString());
        template = template.Replace("{AssemblyName}", obj.AssemblyShortName);
        if (protobuffers != null )
        {
                // The template line that holds the placeholders is repeated for each protobuffer.
                string protoLine = template.Split('\n').First(line => line.Contains("{Protobuffer}"));
                // Example: protobuffer "orders" gives a copy of the line with
                // "$(WebDirectory)\proto\orders.proto" and "orders.proto"; an empty collection
                // removes the line.
                StringBuilder protoLines = new StringBuilder();
                foreach (CalledObject pro in protobuffers)
                {
                    string protoName = pro.SourceName;
                    protoLines.Append(protoLine.Replace("{Protobuffer}", "$(WebDirectory)\\proto\\" +  protoName + ".proto").Replace("{ProtobufferShort}", protoName + ".proto") + "\n");
                }
                template = template.Replace(protoLine + "\n", protoLines.ToString());
        }
        else
        {
            // Without a list, the object's own short assembly name is used as the single proto
            // file.
            template = template.Replace("{Protobuffer}", "$(WebDirectory)\\proto\\" + obj.AssemblyShortName + ".proto");
            template = template.Replace("{ProtobufferShort}", obj.AssemblyShortName + ".proto");
        }
        // Boolean flags are written lower-case ("true"/"false") as MSBuild expects.
        template = template.Replace("{OfficeSupport}", sourcesToInclude.OfficeSupport.ToString().ToLower());
        template = template.Replace("{MailSupport}", sourcesToInclude.MailSupport.ToString().ToLower());
        template = template.Replace("{GrpcClientSupport}", sourcesToInclude.GrpcClientSupport.ToString().ToLower());
        template = template.Replace("{PDFSupport}", sourcesToInclude.PDFSupport.ToString().ToLower());
        template = template.Replace("{SearchSupport}", sourcesToInclude.SearchableSupport.ToString().ToLower());
        if (!String.IsNullOrEmpty(sourcesToInclude.PdfLibrary))
        {
            template = template.Replace("{PdfLibrary}", sourcesToInclude.PdfLibrary.ToLower());
        }
        else
        {
            template = template.Replace("{PdfLibrary}", string.Empty);
        }

        bool psqlSupport = false;
        // PostgreSQL support is on when the properties contain a key spelled as the POSTGRESQL
        // enum name, or always in the XML-driven MSBuild mode.
        if (GxBaseBuilder.properties != null &&
            GxBaseBuilder.properties.ContainsKey(Enum.GetName(typeof(DbmsType), DbmsType.POSTGRESQL)))
            psqlSupport = true;
        if (GxBaseBuilder.CompileWithMSBuildFromXML) //COR3 currently uses .j4b, includes should come from object-buildinfo
            psqlSupport = true;

        template = template.Replace("{PostgresqlSupport}", psqlSupport.ToString().ToLower());


        if (obj.MSBuildImports.Count > 0)
        {
            StringBuilder msbuildImport = new StringBuilder();
            // An import flagged true gets an Exists condition, so a missing target file is skipped
            // instead of failing the build.
            foreach (KeyValuePair<string, bool> import in obj.MSBuildImports)
            {
                string projectImport = "Project=\"" + import.Key + "\"";
                string conditionalImport = import.Value ? " Condition=\"Exists('" + import.Key + "')\"" : "";
                msbuildImport.AppendLine("<Import " + projectImport + conditionalImport + "/>");
            }
            template = template.Replace("{MSBuildImport}", msbuildImport.ToString());
        }
        else
        {
            template = template.Replace("{MSBuildImport}", "");
        }

        List<string> references = new List<string>();
        if (!string.IsNullOrEmpty(commonAssembly))
        {
            // Backslashes become dots so that the name matches the project folder; e.g.
            // "App\Common" becomes "App.Common", referenced as
            // ".\..\App.Common\App.Common.csproj".
            commonAssembly = commonAssembly.Replace('\\', '.');
            references.Add(commonAssembly);
        }

        string projectRefs = string.Empty;
        if (projectReferences != null)
        {
            // Extra project references are normalised the same way, joined one per line and left
            // unconditional.
            projectRefs += string.Join(Environment.NewLine,
                              Array.ConvertAll(projectReferences, p => BuildProjectReference(p.Replace('\\', '.'), ab, false))) + Environment.NewLine;
        }
        if (!string.IsNullOrEmpty(commonAssembly))
        {
            projectRefs += BuildProjectReference(commonAssembly, ab) + Environment.NewLine;
        }

        template = template.Replace("{ProjectReference}", projectRefs);
        // OutputType is the title-cased target type of obj, while the two settings below follow
        // this instance's TargetType. Executables always copy lock-file assemblies; libraries copy
        // them only when package references exist.
        template = template.Replace("{OutputType}", System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(obj.TargetType));
        template = template.Replace("{GenerateDependencyFile}", (TargetType == ObjectBuildDescription.TARGET_EXE).ToString().ToLower());
        template = template.Replace("{SdkType}", ObjectBuildDescription.SDK_TYPE_WEB);
        template = template.Replace("{ExternalReference}", extReferences);
        bool copyLocalLockFileAssemblies;
        if (TargetType == ObjectBuildDescription.TARGET_EXE)
        {
            copyLocalLockFileAssemblies = true;
        }
        else
        {
            copyLocalLockFileAssemblies = !string.IsNullOrEmpty(extPackageReferences);
        }
        template = template.Replace("{CopyLocalLockFileAssemblies}", copyLocalLockFileAssemblies.ToString().ToLower());
        template = template.Replace("{ExternalPackageReference}", extPackageReferences);

        string csprojFile = "";
        string buildDirName = "";
        // A suffix gives a separate folder and project name, e.g. FullName plus "_grpc".
        if (string.IsNullOrEmpty(suffix))
        {
            buildDirName = CSharpBuilderHelper.FullnameToFilename(obj.FullName);
            csprojFile = CSharpBuilderHelper.CsprojFullName(obj);
        }
        else
        {
            buildDirName = CSharpBuilderHelper.FullnameToFilename(obj.FullName + suffix);
            csprojFile = CSharpBuilderHelper.CsprojFullName(obj.FullName + suffix);
        }

        string buildDir = Path.Combine(CSharpBuilderHelper.BUILD_DIR, buildDirName);
        if (!Directory.Exists(buildDir))
        {
            Directory.CreateDirectory(buildDir);
        }

        string projectPath = Path.Combine(buildDir, csprojFile);

        // Writing only on change leaves an unchanged project's timestamp as it was.
        if (!FilesAreEqual_Hash(new FileInfo(projectPath), template))
        {
            File.WriteAllText(projectPath, template);
        }
    }

        /// <summary>
        /// Returns false when the file is missing or its length differs from the new text's length.
        /// Otherwise it takes the file's MD5 from the cache, keyed by file name without directory,
        /// or hashes the file. The new text's UTF-8 hash then replaces the cached one, and the two
        /// are compared byte by byte.
        /// </summary>
        bool FilesAreEqual_Hash(FileInfo targetFile, string newContent)
        {
            if (targetFile.Exists && targetFile.Length == newContent.Length)
            {
                byte[] firstHash;
                if (!CsprojBuilder.ProjectHashes.TryGetValue(targetFile.Name, out firstHash))
                {
                    // SHA cannot be used out of the box since has issues with large byte[] arrays (LOH). 
                    using (System.Security.Cryptography.MD5 hashAlgorithm = System.Security.Cryptography.MD5.Create())
                    using (Stream stream = targetFile.OpenRead())
                    {
                        firstHash = hashAlgorithm.ComputeHash(stream);
                    }
                }

                byte[] secondHash = System.Security.Cryptography.MD5.Create().ComputeHash(new MemoryStream(Encoding.UTF8.GetBytes(newContent)));

                CsprojBuilder.ProjectHashes[targetFile.Name] = secondHash;  // This will update the already stored Hash (if exists) or add a new item.
                CsprojBuilder.ProjectHashes.ShrinkTo(100000, null, null); //We don't expect to reach this capacity. Just to avoid bug and waste of memory.
                for (int i = 0; i < firstHash.Length; i++)
                {
                    if (firstHash[i] != secondHash[i])
                        return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the contents of "&lt;TargetType&gt;.bld" into the response file as its leading
        /// options.
        /// </summary>
        void AddCompileOptions(ObjectBuildDescription obj, StreamWriter sw)
    {
      platformBuilder.appendFileToStream(sw, obj.TargetType + ".bld");
    }

    /// <summary>
    /// With the "strongnamedassembly" option it adds GxAssemblyInfo.cs and the calling stub, whose
    /// class name is the stub name without ".cs". A controller source is added whenever a
    /// controller name is set.
    /// </summary>
    void AddOtherBuildOptions(ObjectBuildDescription obj, CalledObjectCollection sourcesToInclude)
    {
      if (sourcesToInclude != null && platformBuilder.bldConfigOptions.ContainsKey("strongnamedassembly") )
      {
        sourcesToInclude["GxAssemblyInfo.cs"] = new CalledObject("GxAssemblyInfo.cs","");
        if ( obj.CallingStubName.Length > 0)
        {
          sourcesToInclude[obj.CallingStubName] = new CalledObject(obj.CallingStubName, obj.CallingStubName.Substring(0, obj.CallingStubName.Length - 3));
        }
      }
      if (!String.IsNullOrEmpty(obj.ControllerName))
        sourcesToInclude[obj.ControllerName + ".cs"] = new CalledObject(obj.ControllerName + ".cs", String.Empty);
    }

    void AddExternalReferences(ObjectBuildDescription obj, StreamWriter sw )
    {
      // Each external assembly is referenced from bin, e.g. "/r:bin\Foo.dll".
      foreach( ObjectReference reference in obj.References)
      {
        if ( reference.Type == ObjectReferenceType.ExternalAssembly)
        {
          sw.WriteLine( string.Format("/r:bin\\{0}",reference.Reference));
        }
      }
    }

    /// <summary>
    /// Package references are deduplicated by name, and the first occurrence's version wins.
    /// Nothing is returned when ab is null or for reor projects.
    /// </summary>
    string GetCsprojExternalPackageReferences(AssemblyBuilder ab, ObjectBuildDescription obj, bool isReor)
    {
        StringBuilder assemblyReference = new StringBuilder();

        if (ab != null )
        {
            MainInfoStore mainInfo = ab.mainInfo;
            if (!isReor)
            {
                HashSet<string> extPackagesAdded = new HashSet<string>();
                foreach (ObjectReference reference in obj.References)
                {
                    if (reference.Type == ObjectReferenceType.ExternalPackage)
                    {
                        string packageName = reference.Reference;
                        if (!extPackagesAdded.Contains(packageName))
                        {
                            string packageVersion = (string)reference.Arguments;
                            assemblyReference.AppendLine(BuildPackageReference(packageName, packageVersion));
                            extPackagesAdded.Add(packageName);
                        }
                    }
                }
            }
        }

        return assemblyReference.ToString();
    }

    string GetCsprojExternalReferences(ObjectBuildDescription obj, bool isReor = false)
    {
        StringBuilder assemblyReference = new StringBuilder();

        string libraryFile = "library.bld";

        if (!isReor)
        {
            if (File.Exists(libraryFile))
            {
                string[] references = File.ReadAllLines(libraryFile);
                if (references != null && references.Length > 0)
                {
                    // Lines of library.bld containing ':' (such as compiler options) are skipped,
                    // and the rest are added to obj as external assemblies before all of them are
                    // rendered.
                    foreach (string item in references.Where(x => !string.IsNullOrEmpty(x) && x.IndexOf(':') < 0))
                    {
                        obj.addReference(new ObjectReference(item, ObjectReferenceType.ExternalAssembly));
                    }
                }
            }
        }
        foreach (ObjectReference reference in obj.References)
        {
            if (reference.Type == ObjectReferenceType.ExternalAssembly)
            {
                assemblyReference.Append(BuildAssemblyReference(reference.Reference, reference.Reference));
            }
        }

        return assemblyReference.ToString();
    }

    /// <summary>
    /// Renders a Reference item with a HintPath in $(WebBinDirectory); when conditional, it applies
    /// only if that file exists.
    /// </summary>
    string BuildAssemblyReference(string referenceName, string assemblyName, bool conditional = false)
    {
      string conditionalLoad = string.Empty;
      if (conditional)
      {
        conditionalLoad = "Condition=\"Exists('$(WebBinDirectory)\\" + assemblyName + "')\"";
      }
      return "\t\t<Reference Include=\"" + referenceName + "\" " + conditionalLoad + "> " + Environment.NewLine +
            "\t\t\t<HintPath>$(WebBinDirectory)\\" + assemblyName + "</HintPath>" + Environment.NewLine +
        "\t\t</Reference>" + Environment.NewLine;
    }

    /// <summary>
    /// Points to ".\..\&lt;name&gt;\&lt;name&gt;.csproj"; when conditional, it is used only while
    /// "&lt;name&gt;.dll" is absent from $(WebBinDirectory). The NetCore generator number adds an
    /// OutputItemType child.
    /// </summary>
    internal static string BuildProjectReference(string projectName, AssemblyBuilder ab, bool conditional = false)
    {
      string conditionalLoad = string.Empty;
      if (conditional)
      {
        conditionalLoad = "Condition=\"!Exists('$(WebBinDirectory)\\" + projectName + ".dll')\"";
      }
      string projectPath = ".\\..\\" + projectName + "\\" + projectName + ".csproj";
      if (ab.generatorNo == NetCoreGeneratorNo)
      {
        return "\t\t<ProjectReference Include=\"" + projectPath + "\" " + conditionalLoad + ">" + Environment.NewLine +
          "\t\t\t<OutputItemType>$(CommonOutputItemType)</OutputItemType>" + Environment.NewLine +
          "\t\t</ProjectReference>";
      }
      return  "\t\t<ProjectReference Include=\"" + projectPath + "\" " + conditionalLoad + "/>";
    }
 
    internal static string BuildPackageReference(string packageName, string packageVersion)
    {
      // An empty or null version falls back to the $(GenStdVersion) property.
      string version = !String.IsNullOrEmpty(packageVersion) ? packageVersion : "$(GenStdVersion)";
      return "\t\t<PackageReference Include=\"" + packageName + "\" Version=\"" + version + "\"/>";
    }

    /// <summary>
    /// Maps "dll" in any letter case to TARGET_LIBRARY; every other value, including null, is
    /// returned unchanged.
    /// </summary>
    protected override string NormalizeTargetType(string targetType)
    {
      //Use dll instead of library to simplify msbuild log 
      if (!string.IsNullOrEmpty(targetType) && targetType.Equals("dll", StringComparison.OrdinalIgnoreCase))
        return TARGET_LIBRARY;

      return targetType;
    }
  }
}
