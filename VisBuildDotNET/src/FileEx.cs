/*
 * Static helpers that set or clear a file's read-only attribute, and delete a file after clearing
 * that attribute so that a read-only file can still be removed.
 */
using System.IO;

namespace VisBuildDotNET
{
	internal class FileEx
	{
		// Delete a file no matter what its attributes.
		public static void Kill(string filename)
		{
			MakeWriteable(filename);
			File.Delete(filename);
		}

		// Make a file writeable (assuming the file exists.)
		public static bool MakeWriteable(string filename)
		{
			if (File.Exists(filename))
			{
				FileAttributes attr = File.GetAttributes(filename);
				// Returns true only when the attribute was actually cleared, so a missing file or
				// one that is already writeable gives false.
				if ((attr & FileAttributes.ReadOnly) != 0)
				{
					File.SetAttributes(filename, attr & ~FileAttributes.ReadOnly);
					return true;
				}
			}
			return false;
		}

		public static bool MakeReadOnly(string filename)
		{
			if (File.Exists(filename))
			{
				FileAttributes attr = File.GetAttributes(filename);
				if ((attr & FileAttributes.ReadOnly) == 0)
				{
					File.SetAttributes(filename, attr | FileAttributes.ReadOnly);
					return true;
				}
			}
			return false;
		}
	}
}
