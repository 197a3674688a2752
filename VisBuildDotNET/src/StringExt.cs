using System;
using System.Text;

namespace VisBuildDotNET
{
	public static class StringExt
	{
		// Increment the last (or, if requested, the build) number of a version such as 1.0.0.0 or 1,0,0,0.
		// The version is returned unchanged if the number to increment is not numeric.
		public static string IncrVer(this string ver, bool incrBuildNum)
		{
			char sep = ver.IndexOf(',') >= 0 ? ',' : '.';
			string[] parts = ver.Split('.', ',');
			int incrIndex = parts.Length - (incrBuildNum ? 2 : 1);
			if (parts.Length <= incrIndex)
				return ver;

			StringBuilder result = new StringBuilder();
			for (int i = 0; i < parts.Length; ++i)
			{
				if (i != 0)
					result.Append(sep);
				if (i != incrIndex)
				{
					result.Append(parts[i]);
					continue;
				}

				// Resource versions may carry a trailing "\0".
				string part = parts[i];
				// A trailing "\0" is stripped and not written back, so "4\0" becomes "5".
				if (part.EndsWith("\\0"))
					part = part.Substring(0, part.Length - 2);
				int num;
				try
				{
					num = int.Parse(part);
				}
				catch (FormatException)
				{
					return ver;
				}
				result.Append((num + 1).ToString());
			}
			return result.ToString();
		}
	}
}
