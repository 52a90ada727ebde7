/*
 * Holds two lookup stores read from model files. ObjectNamesStore turns a class letter and a
 * numeric id into a lower-case object name by reading fixed-size records from one catalog file per
 * class; each class is loaded once, on first use. MainInfoStore reads main-object entries,
 * GENERATE properties and external-object packages when constructed. Load asks it whether a called
 * object is a main and which package an external object uses.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using EldeRen.SpecFileReader;

namespace EldeRen.Builder
{
	public class ObjectNamesStore
	{
		/// <summary>
		/// Keys are the class letter plus the id padded to four digits, so p and 12 give p0012.
		/// </summary>
		Hashtable objNames;
		/// <summary>
		/// Upper-cased class letters already loaded, tested by substring search.
		/// </summary>
		string loadedTypes;
		short modelNumber, generatorNumber;
		public ObjectNamesStore(short modelNo, short generatorNo)
		{
			objNames = new Hashtable();
			modelNumber = modelNo;
			generatorNumber = generatorNo;
			loadedTypes = "";
		}
		/// <summary>
		/// Loads the class catalog on first use; an unknown or empty name gives "" and a Debug
		/// message.
		/// </summary>
		public string FindName(string objClass, string id, AssemblyBuilderMonitor monitor, bool checkGenerate)
		{
			loadGXP(objClass, checkGenerate);
			string r = (string)objNames[typeAndId(objClass, id)];
			if (r != null && r.Length > 0)
				return r;
			else
			{
				string s = "Object [" + objClass + "," + id + "] was not generated or GX?PRO??.??? does not exist";
				if (monitor != null)
					monitor.Msg((int)MessageType.Debug, s, 0, 0);
				return "";
			}
		}

		public System.Collections.ICollection Names
		{
			get
			{
				return objNames.Values;
			}
		}

		/// <summary>
		/// Each class loads with checkGenerate on; an error in one class is ignored so the others
		/// still load.
		/// </summary>
		public void loadAllGXPCommon()
		{
			try { loadGXP("r"); }
			catch { ;}
			try { loadGXP("o"); }
			catch { ;}
			try { loadGXP("t"); }
			catch { ;}
			try { loadGXP("n"); }
			catch { ;}
			try { loadGXP("p"); }
			catch { ;}
			try { loadGXP("a"); }
			catch { ;}
		}
		public void loadAllGXPWeb()
		{
			try { loadGXP("h"); }
			catch { ;}
		}
		public void loadAllGXPWin()
		{
			try { loadGXP("u"); }
			catch { ;}
			try { loadGXP("w"); }
			catch { ;}
		}
		private void loadGXP(string objClass)
		{
			loadGXP(objClass, true);
		}
		/// <summary>
		/// Loads a class only once, so a later call with a different checkGenerate reuses the first
		/// load's filtering. A missing file still counts as loaded and adds no names.
		/// </summary>
		private void loadGXP(string objClass, bool checkGenerate)
		{
			if (loadedTypes.IndexOf(objClass.ToUpperInvariant()) != -1)
				return;

			// For class p, generator 15 and model 7 the file is GXpPRO15.007, relative to the
			// current directory.
			string fileName = "GX" + objClass + "PRO" + generatorNumber.ToString() + "." + modelNumber.ToString().PadLeft(3, '0');
			if (File.Exists(fileName))
			{
				using (StreamReader sr = new StreamReader(fileName, System.Text.Encoding.ASCII))
				{
					int i = 1;
					char[] buf = new char[660];
					// Reads 660-character records, and a short final read ends the loop. i counts
					// every record, skipped or not, so it is the record's id.
					while (sr.Read(buf, 0, 660) == 660)
					{
						// Skips records that start with NUL, records whose trimmed text ends with
						// an asterisk, and, with checkGenerate, records with a non-space at offset
						// 388.
						if (buf[0] == 0)
						{ i++; continue; };
						string line = new string(buf);
						if (line.TrimEnd().EndsWith("*")) { i++; continue; };
						if ((checkGenerate) && (line.Substring(388, 1) != " ")) { i++; continue; }
						// The name is characters 3 to 130, trimmed and lower-cased.
						objNames[typeAndId(objClass, i.ToString())] = line.Substring(3, 128).Trim().ToLower();
						i++;
					}
				}
			}
			loadedTypes = loadedTypes + objClass.ToUpperInvariant();
		}

		string typeAndId(string type, string id)
		{
			return type + id.PadLeft(4, '0');
		}

		/// <summary>
		/// Takes the other store's loaded classes and a shallow copy of its names, but keeps this
		/// store's model and generator numbers for later loads.
		/// </summary>
		public void copy(ObjectNamesStore ons)
		{
			loadedTypes = ons.loadedTypes;
			objNames = (Hashtable)ons.objNames.Clone();
		}
	}
	public class MainInfoStore
	{
		Hashtable mains, mainNames, generateObject;
		Dictionary<string, KeyValuePair<string, string>> externalObjectPackages; //Dictionary<external object, <external object module, pkg name>>
		HashSet<string>  sdtExternalObjectPackages;
		private const string SDT_EXTERNAL_OBJECT = "41";

		/// <summary>
		/// mmPath is joined without a separator, so it must end with one. With no MM file, all
		/// tables stay empty and the external file is not read.
		/// </summary>
		public MainInfoStore(short modelNo, string mmPath, short generatorNo)
		{
			mains = new Hashtable();
			mainNames = new Hashtable();
			generateObject = new Hashtable();
			externalObjectPackages = new Dictionary<string, KeyValuePair<string, string>>();
			sdtExternalObjectPackages = new HashSet<string>();
			string filename = mmPath + "MM" + modelNo.ToString() + ".ari";
			if (!File.Exists(filename))
				return;
			StringCollection sc = new StringCollection();
			StreamReader sr = new StreamReader(filename, System.Text.Encoding.Default);
			string s;
			while ((s = sr.ReadLine()) != null)
				if (s.Trim().StartsWith("pgm_main_i") || s.Trim().StartsWith("pgm_prop_i"))
					sc.Add(s);
			sr.Close();
			SReader reader = new SReader();
			reader.LoadStringCollection(sc);
			foreach (ArrayList entry in reader.Parse())
			{
				// Only mains of this generator are recorded, keyed by class and padded id; mainNames
				// maps the lower-case object name to its main name.
				if (((string)entry[0] == "pgm_main_i(") && ((string)((ArrayList)entry[4])[1] == generatorNo.ToString()))
				{
					mains[mainId((string)entry[1], (string)entry[2])] = true;
					mainNames[((string)entry[3]).ToLower()] = ((string)((ArrayList)entry[4])[2]).ToLower();
				}
				// Records the lower-case name of each object with a GENERATE property;
				// NotGenerateObject reports whether a name is in this set.
				if (((string)entry[0] == "pgm_prop_i(") && ((string)entry[4] == "GENERATE"))
				{
					generateObject[((string)entry[3]).ToLower()] = true;
				}
			}
			// The external file is read twice. First, external_dep_i lines fill the package map,
			// with later entries overwriting earlier ones; then sdt_map_i lines are read.
			string externalObjectFile = mmPath + "sm" + generatorNo.ToString() + "_" + modelNo.ToString() + ".ari";
			if (!File.Exists(externalObjectFile))
				return;
			sc = new StringCollection();
			using (StreamReader esr = new StreamReader(externalObjectFile, System.Text.Encoding.Default))
				while ((s = esr.ReadLine()) != null)
					if (s.Trim().StartsWith("external_dep_i"))
						sc.Add(s);
			reader = new SReader();
			reader.LoadStringCollection(sc);
			foreach (ArrayList external in reader.Parse())
			{
				externalObjectPackages[(string)external[1]] = new KeyValuePair<string, string>((string)external[2], (string)external[3]);
			}

			sc = new StringCollection();
			using (StreamReader esr = new StreamReader(externalObjectFile, System.Text.Encoding.Default))
				while ((s = esr.ReadLine()) != null)
					if (s.Trim().StartsWith("sdt_map_i"))
						sc.Add(s);
			reader = new SReader();
			reader.LoadStringCollection(sc);
			foreach (ArrayList sdt in reader.Parse())
			{
				// Keeps only SDT entries of the external-object class that name a known external
				// object, which is why the package pass runs first.
				if ((string)sdt[1] == SDT_EXTERNAL_OBJECT)
				{
					string sdtExternalObjectId = (string)sdt[2];
					if (externalObjectPackages.ContainsKey(sdtExternalObjectId) && !sdtExternalObjectPackages.Contains(sdtExternalObjectId))
					{
						sdtExternalObjectPackages.Add(sdtExternalObjectId);
					}
				}
			}
		}

		internal Dictionary<string, KeyValuePair<string, string>> ExternalObjectPackages
		{
			get
			{
				return externalObjectPackages;
			}
		}

		internal HashSet<string> SDTExternalObjectPackages
		{
			get
			{
				return sdtExternalObjectPackages;
			}
		}

		/// <summary>
		/// Trims and pads the id, so proc and " 12" give proc0012.
		/// </summary>
		string mainId(string clsName, string id)
		{
			return clsName + id.Trim().PadLeft(4, '0');
		}

		/// <summary>
		/// Keys are lower-case object names; a miss returns null.
		/// </summary>
		public string GetMainName(string objName)
		{
			return (string)mainNames[objName];
		}

		public bool NotGenerateObject(string objName)
		{
			return generateObject.Contains(objName);
		}

		/// <summary>
		/// Converts the class number to a name first, so 1 and 12 check proc0012; an unknown number
		/// leaves only the padded id.
		/// </summary>
		public bool IsMainObjectByClassId(string clsNum, string id)
		{
			if (mains.Contains(mainId(convertClsNumToClsName(clsNum), id)))
				return true;
			return false;
		}
		public bool IsMainObjectByTypeId(string clsName, string id)
		{
			if (mains.Contains(mainId(clsName, id)))
				return true;
			return false;
		}
		public string convertClsNumToClsName(string clsNum)
		{
			switch (clsNum)
			{
				case "0":
					return "trn";
				case "1":
					return "proc";
				case "2":
					return "rpt";
				case "13":
					return "web";
				case "4":
					return "scr";
				case "33":
					return "mnproc";
				case "42":
					return "svcgrp";
			}
			return "";
		}
	}
}
