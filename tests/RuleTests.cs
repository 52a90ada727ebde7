/*
 * Unit tests for helpers that need no model folder: how the clause reader builds its parse tree,
 * LRU eviction order, path splitting and name conversion, and reference deduplication. Each test
 * builds its inputs directly and checks the results with asserts.
 */
using System.Collections;
using System.Collections.Specialized;
using EldeRen.SpecFileReader;
using Jalnora.Common.Collections;
using Xunit;

namespace EldeRen.Builder.Tests
{
	public class RuleTests
	{
		[Fact]
		public void SReaderGivesEachClauseForm()
		{
			SReader reader = new SReader();
			StringCollection lines = new StringCollection();
			lines.AddRange(new string[] {
				"use_mail_i.",
				"name(a, 12, 'quoted, text', \"double quoted\", [x, y], f(p, [q])).",
				"split(a,",
				"  b). one(1). two." });
			// The last two lines form one clause that spans a line break, followed by two more
			// clauses on one line, so five entries come out in all.
			reader.LoadStringCollection(lines);
			ArrayList parsed = reader.Parse();

			Assert.Equal(5, parsed.Count);
			// A clause with no arguments stays a plain string and keeps its period.
			Assert.Equal("use_mail_i.", parsed[0]);
			// A clause with arguments becomes an ArrayList that starts with the functor and its
			// bracket. Quotes are stripped from the arguments, and lists and nested terms become
			// nested ArrayLists starting with "[" or "f(".
			ArrayList name = (ArrayList)parsed[1];
			Assert.Equal(new object[] { "name(", "a", "12", "quoted, text", "double quoted" }, name.GetRange(0, 5).ToArray());
			Assert.Equal(new object[] { "[", "x", "y" }, ((ArrayList)name[5]).ToArray());
			ArrayList nested = (ArrayList)name[6];
			Assert.Equal(new object[] { "f(", "p" }, nested.GetRange(0, 2).ToArray());
			Assert.Equal(new object[] { "[", "q" }, ((ArrayList)nested[2]).ToArray());
			Assert.Equal(new object[] { "split(", "a", "b" }, ((ArrayList)parsed[2]).ToArray());
			Assert.Equal(new object[] { "one(", "1" }, ((ArrayList)parsed[3]).ToArray());
			Assert.Equal("two.", parsed[4]);
		}

		[Fact]
		public void LRUDictionaryDropsTheLeastRecentlyUsed()
		{
			LRUDictionary<string, int> lru = new LRUDictionary<string, int>(4, System.StringComparer.Ordinal);
			lru.Add("a", 1);
			lru.Add("b", 2);
			lru.Add("c", 3);
			int value;
			// Reading "a" marks it as used, so shrinking to 2 drops "b", the oldest untouched
			// entry.
			Assert.True(lru.TryGetValue("a", out value));
			lru.ShrinkTo(2, null, null);
			Assert.False(lru.TryGetValue("b", out value));
			// Setting by index counts as a use, so shrinking to 1 keeps "c" and drops "a".
			lru["c"] = 30;
			lru.ShrinkTo(1, null, null);
			Assert.False(lru.TryGetValue("a", out value));
			Assert.True(lru.TryGetValue("c", out value));
			Assert.Equal(30, value);
		}

		[Fact]
		public void ParseNameSplitsAtTheLastSeparator()
		{
			string path, name;
			Utils.ParseName(@"a\b\x", out path, out name);
			// The path keeps its trailing backslash; with no separator, the path is empty.
			Assert.Equal(@"a\b\", path);
			Assert.Equal("x", name);
			Utils.ParseName("x", out path, out name);
			Assert.Equal("", path);
			Assert.Equal("x", name);
			// FullnameToFilename maps backslashes to dots, while FilenameToFullname maps dashes to
			// backslashes.
			Assert.Equal("a.b.x", CSharpBuilderHelper.FullnameToFilename(@"a\b\x"));
			Assert.Equal(@"a\b\x", CSharpBuilderHelper.FilenameToFullname("a-b-x"));
		}

		[Fact]
		public void AddReferenceKeepsReferencesUniqueByNameAndType()
		{
			ObjectBuildDescription description = new ObjectBuildDescription();
			description.addReference(new ObjectReference("x", ObjectReferenceType.InnerRef));
			// This repeats the same name and type, so it is not added; the Leaf reference with the
			// same name is kept, giving 2.
			description.addReference(new ObjectReference("x", ObjectReferenceType.InnerRef));
			description.addReference(new ObjectReference("x", ObjectReferenceType.Leaf));
			Assert.Equal(2, description.References.Count);
		}
	}
}
