/*
 * Parses a state file with SReader and returns null when the file is missing, which Load treats
 * like an empty file.
 */
using System.IO;
using System.Collections;
using EldeRen.SpecFileReader;

namespace EldeRen.Builder
{
	public class StateFileParser
	{
		public StateFileParser()
		{
			
		}
		public ArrayList Parse(string fileToLoad)
		{
			if (!File.Exists(fileToLoad))
				return null;
			else
			{
				SReader reader = new SReader();
				reader.Read(fileToLoad);
				return reader.Parse();
			}
		}
	}
}
