/*
 * A keyed set of CalledObject entries backed by a Hashtable, plus support flags merged from build
 * descriptions. Enumerating yields only the CalledObject values, in Hashtable order, which is
 * unspecified.
 */
using System;
using System.Collections;

namespace EldeRen.Builder
{
	public class CalledObjectCollection : System.Collections.IEnumerable
	{
		public bool OfficeSupport
		{
			get;
			private set;
		}

		public bool MailSupport
		{
			get;
			private set;
		}

		public bool PDFSupport
		{
			get;
			private set;
		}

		public bool FileSupport
		{
			get;
			private set;
		}

		public bool SearchableSupport
		{
			get;
			private set;
		}

		public bool GrpcClientSupport
		{
			get;
			private set;
		}

		public string PdfLibrary
		{
			get;
			private set;
		}

		Hashtable objCollection;
		public CalledObjectCollection()
		{
			objCollection = new Hashtable();
		}
		/// <summary>
		/// Reading a missing key inserts and returns an empty CalledObject, so use Contains to test
		/// for a key without adding it; the setter replaces or adds.
		/// </summary>
		public CalledObject this[string s]
		{
			get
			{
				CalledObject co = (CalledObject)objCollection[s];
				if (co == null)
				{
					co = new CalledObject();
					objCollection.Add(s, co);
				}
				return co;
			}
			set
			{
				objCollection[s] = value;
			}
		}
		public bool Contains(string s)
		{
			return objCollection.Contains(s);
		}
		public System.Collections.IEnumerator GetEnumerator()
		{
			return new CalledObjectEnumerator(objCollection.GetEnumerator());
		}

		/// <summary>
		/// Flags accumulate by OR, so once any merged description sets one it stays true;
		/// PdfLibrary keeps the first non-empty value merged.
		/// </summary>
		public void Support(ObjectBuildDescription refItem)
		{
			FileSupport |= refItem.FileSupport;
			MailSupport |= refItem.MailSupport;
			OfficeSupport |= refItem.OfficeSupport;
			PDFSupport |= refItem.PDFSupport;
			SearchableSupport |= refItem.SearchableSupport;
			GrpcClientSupport |= refItem.GrpcClientSupport;
			if (String.IsNullOrEmpty(PdfLibrary) && !String.IsNullOrEmpty(refItem.PdfLibrary))
			{
				PdfLibrary = refItem.PdfLibrary;
			}
		}
	}
	public class CalledObjectEnumerator : System.Collections.IEnumerator
	{
		System.Collections.IEnumerator hashEn;
		public CalledObjectEnumerator(System.Collections.IEnumerator en)
		{
			hashEn = en;
		}
		public object Current
		{
			get
			{
				// Unwraps the Hashtable's DictionaryEntry so callers see CalledObject values, not
				// key/value pairs.
				return ((DictionaryEntry)hashEn.Current).Value;
			}
		}
		public bool MoveNext()
		{
			return hashEn.MoveNext();
		}
		public void Reset()
		{
			hashEn.Reset();
		}
	}
}
