/*
 * Path helpers that treat names containing "://" as URIs, splitting their directory at the last
 * slash or backslash.
 */
using System;
using System.IO;

namespace VisBuildDotNET
{
	// PathEx provides extensions to 
	//	Path
	internal class PathEx
	{
		public static bool IsURI(string path)
		{
			// Index above zero means a scheme precedes it.
			return path.IndexOf("://") > 0;
		}

		public static string GetDirectoryName(string path)
		{
			if (IsURI(path))
			{
				int i = path.LastIndexOfAny(new char[]{'/','\\'});
				if (i > 0)
					return path.Substring(0, i);
				
				return path;
			}

			return Path.GetDirectoryName(path);
		}
	}
}
