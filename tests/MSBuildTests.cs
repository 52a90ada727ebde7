/*
 * Tests the MSBuild path, where Build writes a project file under ../build/<name>/ from the
 * template and compiles it. Tests append clauses to the state files, library.bld and model.info,
 * then check which elements the project gets. They also check that a project with unchanged
 * content is not rewritten, the XML build and its output, the separate project of a gRPC service,
 * projects made from a .bld list or as a module with protobuffers, the service settings files and
 * what a CUTILITY main is built as. The MSBuild flags are static fields that each test sets before
 * building.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace EldeRen.Builder.Tests
{
	public class MSBuildTests
	{
		[Fact]
		public void BuildWritesTheProjectFromTheTemplateOnceForTheSameContent()
		{
			using (Model model = new Model("csharp"))
			{
				// These clauses give the mail, office, PDF, search and gRPC client elements, the
				// itext PDF library, Extra.dll as a reference and a link from pcalca to external
				// object extobj.
				File.AppendAllText("../state/state12_1_pcalca.ari", "use_mail_i. use_office_i. is_pdf_i. is_searchable_i.\n" +
					"is_grpc_client_support_i. pdf_lib_i(itext).\nmodule_info_i(pcalca, AssemblyName, Extra.dll).\nuse_external_object_i(extobj).\n");
				// Maps extobj to package Acme.Package version 2.1.0, which becomes a
				// PackageReference.
				File.WriteAllText("../state/sm12_1.ari", "external_dep_i(extobj, Acme.Package, 2.1.0).\n");
				// A bare name in library.bld becomes a Reference element.
				File.AppendAllText("library.bld", "Bare.dll\n");
				// The info file's other names are build options, so POSTGRESQL=1 gives
				// PostgresqlSupport.
				File.AppendAllText("model.info", "POSTGRESQL=1\n");
				GxBaseBuilder.CompileWithMSBuild = true;
				Assert.True(model.Builder().Build("amain", "exe"));
				string project = File.ReadAllText("../build/amain/amain.csproj");
				foreach (string part in new string[] { @"<Compile Include = ""$(WebDirectory)\amain.cs"" />",
					@"<Compile Include = ""$(WebDirectory)\pcalca.cs"" />", @"<Compile Include = ""$(WebDirectory)\pcalcb.cs"" />",
					@"<Reference Include=""Extra.dll"" >", @"<Reference Include=""Bare.dll"" >",
					@"<PackageReference Include=""Acme.Package"" Version=""2.1.0""/>", @"<ProjectReference Include="".\..\Acme.Common\Acme.Common.csproj"" />",
					"<OutputType>Exe</OutputType>", "<MailSupport>true</MailSupport>", "<OfficeSupport>true</OfficeSupport>",
					"<PDFSupport>true</PDFSupport>", "<SearchSupport>true</SearchSupport>", "<GrpcClientSupport>true</GrpcClientSupport>",
					"<PdfLibrary>itext</PdfLibrary>", "<PostgresqlSupport>true</PostgresqlSupport>" })
					Assert.Contains(part, project);
				// The second build yields the same content, so the project must not be written
				// again; its backdated write time stays unchanged.
				DateTime old = new DateTime(2001, 1, 1);
				File.SetLastWriteTime("../build/amain/amain.csproj", old);
				Assert.True(model.Builder().Build("amain", "exe"));
				Assert.Equal(old, File.GetLastWriteTime("../build/amain/amain.csproj"));
			}
		}

		[Fact]
		public void BuildFromXmlCompilesTheProjectAndTheProgramRuns()
		{
			using (Model model = new Model("csharp"))
			{
				GxBaseBuilder.CompileWithMSBuild = true;
				// Both flags together make Compile build the project from its XML.
				GxBaseBuilder.CompileWithMSBuildFromXML = true;
				Assert.True(model.Builder().Build("amain", "exe"));
				// The program prints the same result as with the response-file build.
				Assert.Equal("amain: 2 4 pcalcb", CSharpBuildTests.run("bin/amain.exe"));
			}
		}

		[Fact]
		public void GrpcServiceOfTheNetCoreGeneratorGetsItsOwnProject()
		{
			using (Model model = new Model("csharp"))
			{
				// Switches the info file to generator 41, which the test name calls the NetCore
				// generator.
				File.WriteAllText("model.info", "Generator=41\nModel=1\nNamespace=Acme\n");
				// is_grpc_server_i gives msvc a second project, msvc_grpc, holding its service and
				// startup sources.
				File.WriteAllText("../state/state41_1_msvc.ari", "current_obj_i(msvc, svcgrp, 9).\nis_grpc_server_i.\n");
				GxBaseBuilder.CompileWithMSBuild = true;
				Assert.True(model.Builder().Build("msvc", "exe"));
				Assert.True(File.Exists("../build/msvc/msvc.csproj"));
				string project = File.ReadAllText("../build/msvc_grpc/msvc_grpc.csproj");
				Assert.Contains("<IsGrpcService>true</IsGrpcService>", project);
				Assert.Contains(@"$(WebDirectory)\msvc_grpc_service.cs", project);
				Assert.Contains(@"$(WebDirectory)\msvc_startup.cs", project);
			}
		}

		[Fact]
		public void BuildCSProjFromRspGathersTheListedSourcesAndTheirReferences()
		{
			using (Model model = new Model("csharp"))
			{
				// The /r: path keeps only the file name, and a bare dll is also a reference; the
				// /resource line adds nothing, and pcalcb.cs is absent because it is not listed.
				File.WriteAllLines("libset.bld", new string[] { "amain.cs", "pcalca.cs", @"/r:lib\Ref1.dll", "Ref2.dll", "/resource:res.dll" });
				// pcalca.cs is listed, so its module reference Own.dll joins the project.
				File.AppendAllText("../state/state12_1_pcalca.ari", "module_info_i(pcalca, AssemblyName, Own.dll).\n");
				// sdt_map_i ties 41 to sdtobj, whose external dependency becomes the Acme.Sdt
				// PackageReference.
				File.WriteAllText("../state/sm12_1.ari", "external_dep_i(sdtobj, Acme.Sdt, 1.0.0).\nsdt_map_i(41, sdtobj).\n");
				AssemblyBuilder builder = model.Builder();
				// LoadObject loads libset once as a Target and keeps it in the builder's state
				// cache.
				CSharpObjectBuildDescription libset = (CSharpObjectBuildDescription)builder.LoadObject("libset");
				libset.BuildCSProjFromRsp(builder, "Acme", libset, new List<string> { "libset" });
				string project = File.ReadAllText("../build/libset/libset.csproj");
				foreach (string part in new string[] { @"$(WebDirectory)\amain.cs", @"$(WebDirectory)\pcalca.cs",
					@"<Reference Include=""Ref1.dll"" >", @"<Reference Include=""Ref2.dll"" >", @"<Reference Include=""Own.dll"" >",
					@"<PackageReference Include=""Acme.Sdt"" Version=""1.0.0""/>",
					@"<Import Project=""..\..\web\Acme.Common.sdts.targets"" Condition=""Exists('..\..\web\Acme.Common.sdts.targets')""/>" })
					Assert.Contains(part, project);
				Assert.DoesNotContain("res.dll", project);
				Assert.DoesNotContain("pcalcb.cs", project);
			}
		}

		[Fact]
		public void BuildConfigFileWritesTheServiceSettings()
		{
			using (Model model = new Model("csharp"))
			{
				((CSharpObjectBuildDescription)model.Builder().LoadObject("msvc")).BuildConfigFile("msvc");
				// Each of the three settings files is written under msvc_grpc and names that
				// project.
				foreach (string file in new string[] { "Properties/launchsettings.json", "appsettings.json", "appsettings.Development.json" })
					Assert.Contains("\"msvc_grpc\"", File.ReadAllText("../build/msvc_grpc/" + file));
			}
		}

		[Fact]
		public void BuildCSprojModuleHoldsEveryProtobufferOnlyWithGrpc()
		{
			using (Model model = new Model("csharp"))
			{
				AssemblyBuilder builder = model.Builder();
				CalledObjectCollection protobuffers = new CalledObjectCollection();
				protobuffers["first"] = new CalledObject("first", "first");
				protobuffers["second"] = new CalledObject("second", "second");
				foreach (string name in new string[] { "mgrpc", "mplain" })
				{
					CalledObjectCollection sources = new CalledObjectCollection();
					sources["pcalca"] = new CalledObject("pcalca.cs", "pcalca");
					CSharpObjectBuildDescription module = (CSharpObjectBuildDescription)builder.LoadObject(name);
					// Only mgrpc passes true, and only then does each protobuffer become a
					// Protobuf element from the proto folder.
					module.BuildCSprojModule(builder, module, sources, "Acme.Common", name == "mgrpc", protobuffers);
				}
				string grpc = File.ReadAllText("../build/mgrpc/mgrpc.csproj");
				Assert.Contains(@"<Protobuf Include=""$(WebDirectory)\proto\first.proto"" Link=""first.proto""", grpc);
				Assert.Contains(@"<Protobuf Include=""$(WebDirectory)\proto\second.proto"" Link=""second.proto""", grpc);
				Assert.DoesNotContain("<Protobuf ", File.ReadAllText("../build/mplain/mplain.csproj"));
			}
		}

		[Fact]
		public void CUtilityMakesAnExeOnlyOfAMain()
		{
			using (Model model = new Model("csharp"))
			{
				// pgm_main_i registers umain as a main for generator 12; both state files mark
				// their object CUTILITY.
				File.AppendAllText("../state/MM1.ari", "pgm_main_i(proc, 9, umain, [12, umain]).\n");
				File.WriteAllText("../state/state12_1_umain.ari", "current_obj_i(umain, proc, 9).\nij_main_object(umain, proc, 9, umain, CUTILITY).\n");
				File.WriteAllText("../state/state12_1_uproc.ari", "current_obj_i(uproc, proc, 8).\nij_main_object(uproc, proc, 8, uproc, CUTILITY).\n");
				AssemblyBuilder builder = model.Builder();
				// LoadObject strips the platform's ".cs" extension, so this loads umain.
				ObjectBuildDescription main = builder.LoadObject("umain.cs");
				Assert.Equal(@"bin\umain.exe", main.AssemblyName);
				Assert.Equal("x86", main.TargetPlatform);
				// uproc is not a main, so it is built as a dll.
				Assert.Equal(@"bin\uproc.dll", builder.LoadObject("uproc").AssemblyName);
			}
		}
	}
}
