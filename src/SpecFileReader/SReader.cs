using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Text;

namespace EldeRen.SpecFileReader
{
	/// <summary>
	/// Reads Prolog-like clauses, each ending with a dot. A bare atom gives its text with the dot; a
	/// compound gives a list whose item 0 is the name with its open parenthesis, and a list argument
	/// gives a list whose item 0 is "[".
	/// </summary>
	public class SReader
	{
		private string text = "";
		private int pos;

		public void Read(string fileName)
		{
			text = File.ReadAllText(fileName, Encoding.Default);
		}

		public void LoadStringCollection(StringCollection lines)
		{
			StringBuilder sb = new StringBuilder();
			foreach (string line in lines)
				sb.AppendLine(line);
			text = sb.ToString();
		}

		public ArrayList Parse()
		{
			ArrayList clauses = new ArrayList();
			pos = 0;
			skipWhite();
			while (pos < text.Length)
			{
				int start = pos;
				object clause = parseTerm();
				// A stray closing bracket is passed over so that the next clause is still read.
				if (pos == start)
				{
					pos++;
					continue;
				}
				skipWhite();
				// A compound clause ends with its own dot; a bare atom keeps the dot in its text.
				if (pos < text.Length && text[pos] == '.')
					pos++;
				clauses.Add(clause);
				skipWhite();
			}
			return clauses;
		}

		private object parseTerm()
		{
			skipWhite();
			if (pos >= text.Length)
				return "";
			char c = text[pos];
			if (c == '\'' || c == '"')
			{
				int end = text.IndexOf(c, pos + 1);
				if (end < 0)
					end = text.Length;
				string quoted = text.Substring(pos + 1, end - pos - 1);
				pos = end + 1;
				return quoted;
			}
			if (c == '[')
			{
				pos++;
				return parseArguments("[", ']');
			}
			int start = pos;
			while (pos < text.Length && "()[],'\"".IndexOf(text[pos]) < 0 && !char.IsWhiteSpace(text[pos]))
				pos++;
			string atom = text.Substring(start, pos - start);
			if (pos < text.Length && text[pos] == '(')
			{
				pos++;
				return parseArguments(atom + "(", ')');
			}
			return atom;
		}

		private ArrayList parseArguments(string marker, char close)
		{
			ArrayList items = new ArrayList();
			items.Add(marker);
			skipWhite();
			if (pos < text.Length && text[pos] == close)
			{
				pos++;
				return items;
			}
			while (pos < text.Length)
			{
				items.Add(parseTerm());
				skipWhite();
				if (pos < text.Length && text[pos] == ',')
				{
					pos++;
					continue;
				}
				if (pos < text.Length && text[pos] == close)
					pos++;
				break;
			}
			return items;
		}

		private void skipWhite()
		{
			while (pos < text.Length && char.IsWhiteSpace(text[pos]))
				pos++;
		}
	}
}
