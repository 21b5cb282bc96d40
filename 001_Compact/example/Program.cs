using System;
using Compact;

/// <summary>
/// Prints what each CompactLibrary helper gives for a path and, given a folder, moves the file there:
/// CompactExample PATH [FOLDER\]
/// </summary>
class Program
{
	static void Main(string[] args)
	{
		CompactLibrary library = new CompactLibrary();
		string path = args[0];
		string fileName = path.Substring(library.fncGetDirectory(path).Length);
		bool valid = library.fncValidateFileName(fileName);

		Console.WriteLine("DOS-compatible:     " + library.fncMakeDosCompatible(path));
		Console.WriteLine("Folder:             " + library.fncGetDirectory(path));
		Console.WriteLine("Without extension:  " + library.fncRemoveExt(path));
		Console.WriteLine("Extension:          " + library.fncGetExtension(path));
		Console.WriteLine("Valid file name:    " + valid);
		Console.WriteLine("Despaced:           " + library.fncDespace(path));
		Console.WriteLine("Fitted to 20:       " + library.fncFitString(path, 20));
		Console.WriteLine("Holds a backslash:  " + library.fncContains(path, '\\'));
		if (!valid)
			library.msg("Not a valid file name: " + fileName);
		if (args.Length > 1)
			Console.WriteLine("Moved:              " + library.fncDelete(path, args[1]));
	}
}
