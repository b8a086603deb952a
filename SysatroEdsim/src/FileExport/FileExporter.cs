/*
 * Creates or truncates the file at the given path and writes the text in one of three shapes,
 * chosen by matching the lower-cased path's ending against two suffixes read through
 * ReadBootstrapText.
 */
namespace FileExport {

	using System;
	using System.Windows.Forms;

	internal class FileExporter {
		internal static void WriteFile(string path, string text) {
			// The stream opens before any suffix test, so an existing file is emptied whichever
			// branch runs.
			System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write);
			System.IO.StreamWriter writer = default(System.IO.StreamWriter);
			// Suffixes are tested in order, so a path matching both takes this branch.
			if (path.ToLower().EndsWith(SecureLoader.AssemblyLoader.ReadBootstrapText(41772))) {
				writer = new System.IO.StreamWriter(stream);
				writer.WriteLine(text);
				writer.Flush();
				writer.Close();
				return;
			}

			if (path.ToLower().EndsWith(SecureLoader.AssemblyLoader.ReadBootstrapText(41782))) {
				writer = new System.IO.StreamWriter(stream);
				writer.WriteLine(SecureLoader.AssemblyLoader.ReadBootstrapText(41792));
				// The text passes through five Replace calls in sequence, each seeing the previous
				// result, then sits between fixed lines.
				writer.WriteLine(SecureLoader.AssemblyLoader.ReadBootstrapText(41902) + text.Replace(SecureLoader.AssemblyLoader.ReadBootstrapText(41924), SecureLoader.AssemblyLoader.ReadBootstrapText(42008)).Replace(SecureLoader.AssemblyLoader.ReadBootstrapText(42038), SecureLoader.AssemblyLoader.ReadBootstrapText(42046)).Replace(SecureLoader.AssemblyLoader.ReadBootstrapText(42062), SecureLoader.AssemblyLoader.ReadBootstrapText(42084)).Replace(SecureLoader.AssemblyLoader.ReadBootstrapText(42094), SecureLoader.AssemblyLoader.ReadBootstrapText(42116)).Replace(SecureLoader.AssemblyLoader.ReadBootstrapText(42126), SecureLoader.AssemblyLoader.ReadBootstrapText(42142)) + SecureLoader.AssemblyLoader.ReadBootstrapText(42162));
				writer.WriteLine(SecureLoader.AssemblyLoader.ReadBootstrapText(42174));
				writer.Flush();
				writer.Close();
				return;
			}

			writer = new System.IO.StreamWriter(stream);
			writer.WriteLine(text);
			writer.Flush();
			writer.Close();
		}
	}
}
