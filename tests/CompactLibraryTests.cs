/*
 * Checks CompactLibrary's helpers: string helpers against fixed paths and names, and the move
 * helper against a real temporary folder. Each theory passes its inputs to one helper and compares
 * the result with the expected value.
 */
using System.IO;
using Compact;
using Xunit;

public class CompactLibraryTests
{
	/// <summary>
	/// xUnit builds a new class instance for each test, so no library state carries from one test
	/// to the next.
	/// </summary>
	readonly CompactLibrary library = new CompactLibrary();

	[Theory]
	[InlineData(@"C:\Program Files\app.cfg", @"C:\Progra~1\app.cfg")]
	[InlineData(@"C:\Projects\app.cfg", @"C:\Projec~1\app.cfg")]
	[InlineData(@"C:\Project\app.cfg", @"C:\Project\app.cfg")]
	[InlineData(@"C:\Program Files\readme", @"C:\Progra~1\readme")]
	[InlineData(@"C:\my.dir\Projects\app.cfg", @"C:\my.dir\Projec~1\app.cfg")]
	public void MakeDosCompatible_ShortensPartsOfEightOrMore(string path, string expected)
	{
		// Parts of eight or more characters become six plus "~1" ("Projects" gives "Projec~1").
		// The seven-character "Project" stays whole, and a dotted folder name is kept.
		Assert.Equal(expected, library.fncMakeDosCompatible(path));
	}

	[Theory]
	[InlineData("abcdef", "cde", true)]
	[InlineData("aab", "ab", true)]
	[InlineData("abcdef", "b", true)]
	[InlineData("abcdef", "ced", false)]
	[InlineData("xxab", "abc", false)]
	[InlineData("ab", "abc", false)]
	[InlineData("", "a", false)]
	[InlineData("abc", "", false)]
	public void Contains_FindsAStringInAString(string full, string part, bool expected)
	{
		// An empty part, and a part longer than the whole ("ab" against "abc"), are both expected
		// to give false.
		Assert.Equal(expected, library.fncContains(full, part));
	}

	[Theory]
	[InlineData(@"C:\dir", '\\', true)]
	[InlineData("abc", '\\', false)]
	[InlineData("", 'a', false)]
	public void Contains_FindsACharInAString(string full, char part, bool expected)
	{
		Assert.Equal(expected, library.fncContains(full, part));
	}

	[Theory]
	[InlineData(@"C:\dir\a.tar.gz", @"C:\dir\", @"C:\dir\a", "gz")]
	[InlineData("name", "", "name", "name")]
	public void Directory_NameAndExtension_SplitAtBackslashesAndDots(string path, string directory, string withoutExtension, string extension)
	{
		Assert.Equal(directory, library.fncGetDirectory(path));
		Assert.Equal(withoutExtension, library.fncRemoveExt(path));
		Assert.Equal(extension, library.fncGetExtension(path));
	}

	[Theory]
	[InlineData("a.txt", true)]
	[InlineData("a.b.txt", false)]
	[InlineData("a:b.txt", false)]
	[InlineData("a\"b.txt", false)]
	public void ValidateFileName_RejectsBadCharactersAndASecondDot(string name, bool expected)
	{
		Assert.Equal(expected, library.fncValidateFileName(name));
	}

	[Fact]
	public void Despace_TurnsSpacesIntoUnderscores()
	{
		Assert.Equal(@"C:\my_dir\a_b.txt", library.fncDespace(@"C:\my dir\a b.txt"));
	}

	[Theory]
	[InlineData(@"C:\dir\sub\file.txt", 12, @"..\file.txt")]
	[InlineData(@"abc\def", 7, @"..\def")]
	[InlineData(@"abc\def", 8, @"abc\def")]
	public void FitString_KeepsTheTailBehindTwoDots(string path, int length, string expected)
	{
		Assert.Equal(expected, library.fncFitString(path, length));
	}

	[Fact]
	public void Delete_MovesTheFileIntoTheFolder()
	{
		string from = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		// The trailing separator is needed because the test joins the file name straight onto this
		// folder ("to + doc.001").
		string to = Directory.CreateDirectory(Path.Combine(from, "deleted")).FullName + Path.DirectorySeparatorChar;
		string file = Path.Combine(from, "doc.001");
		File.WriteAllText(file, "page");

		Assert.True(library.fncDelete(file, to));

		Assert.False(File.Exists(file));
		Assert.Equal("page", File.ReadAllText(to + "doc.001"));
		Directory.Delete(from, true);
	}
}
