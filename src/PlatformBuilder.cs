/*
 * Base for platform builders. It provides do-nothing defaults for hooks that subclasses override
 * (BeforeBuild, StartBuild, Make, EndBuild, reference filtering) and shared helpers for running
 * tools, reading settings and collecting files to copy. Settings come from the vars dictionary
 * before the process environment. CopyFolder copies nothing itself; it adds post-build Copy
 * references to the given description.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace EldeRen.Builder
{
	public class PlatformBuilder
	{
		public const string LAST_TIME_COPY = "LastTimeCopy";


		public const string IMAGES_TXT = "Images.txt";
		ListDictionary vars;

		public PlatformBuilder(ListDictionary vars)
		{
			this.vars = vars;
		}

		internal virtual string Extension
		{
			get
			{
				return String.Empty;
			}
		}

		public virtual void BeforeBuild(string appNamespace, bool isReorg, bool anySDT)
		{

		}

		public virtual ObjectBuildDescription GetNewObjectBuildDescription(ObjectReferenceType type)
		{
			return GetNewObjectBuildDescription(type, null);
		}

		public virtual ObjectBuildDescription GetNewObjectBuildDescription(ObjectReferenceType type, object arguments)
		{
			return new ObjectBuildDescription();
		}

		/// <summary>
		/// The base class builds nothing and reports false.
		/// </summary>
		public virtual bool Make(ObjectBuildDescription target, CalledObjectCollection sourcesToInclude, string appNameSpace)
		{
			return false;
		}

		public virtual void StartBuild(ObjectBuildDescription obd, MainInfoStore mainInfo, bool isReorg)
		{
		}

		public virtual void EndBuild(ObjectBuildDescription obd)
		{
		}

		public virtual bool EndBuildService()
		{
			return true;
		}

		/// <summary>
		/// Reads standard output to the end before waiting, so a tool that fills the pipe cannot
		/// block the wait; standard error is not captured. Returns the exit code.
		/// </summary>
		public int exec(string file, string args, string wd, out string output)
		{
			using (Process p = new Process())
			{
				p.StartInfo.FileName = file;
				p.StartInfo.Arguments = args;
				p.StartInfo.WorkingDirectory = wd;
				p.StartInfo.CreateNoWindow = true;
				p.StartInfo.UseShellExecute = false;
				p.StartInfo.RedirectStandardOutput = true;
				p.Start();
				output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return p.ExitCode;
			}
		}

		/// <summary>
		/// A key present in vars wins even if its value is null, which the two-argument overload
		/// turns into def.
		/// </summary>
		public string getenv(string name)
		{
			if (vars.Contains(name))
				return (string)vars[name];
			else
				return Environment.GetEnvironmentVariable(name);
		}
		public string getenv(string name, string def)
		{
			string s = getenv(name);
			if (s == null)
				return def;
			else
				return s;
		}

		public void appendFileToStream(StreamWriter sw, string file)
		{
			if (!File.Exists(file))
				return;
			StreamReader sr = new StreamReader(file);
			string s;
			while ((s = sr.ReadLine()) != null)
				sw.WriteLine(s);
			sr.Close();
		}
		public void CopyFolder(string Src, string Dst, ObjectBuildDescription obd, string filter, string staticPath)
		{
			CopyFolder(Src, Dst, obd, filter, staticPath, false);
		}

		/// <summary>
		/// Dst gets a trailing separator and is created, but is used only for recursion; each file
		/// becomes a Copy reference using its source path.
		/// </summary>
		public void CopyFolder(string Src, string Dst, ObjectBuildDescription obd, string filter, string staticPath, bool copyOnlyChanged)
		{
			if (Directory.Exists(Src))
			{
				if (Dst[Dst.Length - 1] != Path.DirectorySeparatorChar)
					Dst += Path.DirectorySeparatorChar;
				if (!Directory.Exists(Dst))
					Directory.CreateDirectory(Dst);

				string[] Files;
				DateTime dt = DateTime.MinValue;
				// The marker file's previous write time becomes the cutoff, and the marker is then
				// touched to now. Without a marker, one is created and the cutoff stays
				// DateTime.MinValue, so every file qualifies.
				if (copyOnlyChanged)
				{
					if (File.Exists(Src + "\\" + LAST_TIME_COPY))
					{
						dt = File.GetLastWriteTime(Src + "\\" + LAST_TIME_COPY);
						File.SetLastWriteTime(Src + "\\" + LAST_TIME_COPY, DateTime.Now);
					}
					else
						File.Create(Src + "\\" + LAST_TIME_COPY).Close();
				}

				Files = Directory.GetFileSystemEntries(Src, filter);

				// Subfolders recurse with *.* and without change tracking, so the filter and
				// cutoff apply only at this level; when tracking, the marker file itself is never
				// added.
				foreach (string Element in Files)
				{
					// Sub directories
					if (Directory.Exists(Element))
						CopyFolder(Element, Dst + Path.GetFileName(Element), obd, "*.*", staticPath);

					// Files in directory
					else
						if (!copyOnlyChanged)
							obd.addPostBuildReference(new ObjectReference(Element, staticPath, ObjectReferenceType.Copy));
						else if (Path.GetFileName(Element) != LAST_TIME_COPY)
						{
							if (File.GetLastWriteTime(Element) > dt ||
								File.GetCreationTime(Element) > dt)
								obd.addPostBuildReference(new ObjectReference(Element, staticPath, ObjectReferenceType.Copy));
						}
				}
			}
		}

		/// <summary>
		/// For generator 15, model 7 and name foo this gives statePath plus state15_7_foo.ari, so
		/// statePath must end with a separator.
		/// </summary>
		internal virtual string buildInfoPath(string statePath, short generatorNo, short modelNo, string name)
		{
			return statePath + "state" + generatorNo.ToString() + "_" + modelNo.ToString() + "_" + name + ".ari";
		}

		internal virtual void ProcessExternalReferences(ObjectBuildDescription target,  Dictionary<string, ObjectReference> callTreeExternalReferences)
		{
			
		}
		internal virtual bool ExcludeReference(ObjectBuildDescription rootObj, ObjectReference objRef)
		{
			return false;
		}
	}
}
