using System;
using System.IO;
using System.Text;

namespace ZalveZo
{
	/// <summary>
	/// Writes a file into a .tmp beside it, then <see cref="File.Replace"/> over the target.
	/// 
	/// Replace is the atomic part. It either completes or it does not; there is no
	/// instant at which the file on disk is half old and half new. Writing the file
	/// directly has no such guarantee, and a crash or a full disk in the middle leaves
	/// garbage at exactly the path that is read back next launch.
	/// </summary>
	public static class SafeFile
	{
		/// <summary>
		/// The tmp file sits beside the target so Replace and Move stay on one volume. A stale tmp
		/// from an earlier crash is simply overwritten by File.Create.
		/// </summary>
		public static void Write(string path, Action<Stream> write)
		{
			var tmp = path + ".tmp";
			Directory.CreateDirectory(Path.GetDirectoryName(path));

			// The stream must be closed before Replace or Move, or the tmp file is still open.
			using (var fs = File.Create(tmp))
				write(fs);

			// Replace needs an existing target, so the first save falls back to Move.
			if (File.Exists(path)) File.Replace(tmp, path, null);
			else File.Move(tmp, path);
		}

		public static void WriteText(string path, string text)
		{
			// No BOM, so readers see the text starting from its first character.
			var bytes = new UTF8Encoding(false).GetBytes(text);
			Write(path, s => s.Write(bytes, 0, bytes.Length));
		}
	}
}
