using System;
using System.IO;

namespace VisBuildDotNET
{
	/// <summary>
	/// Creates a property wrapper for a source (C#, VB, J#, C++) or resource (rc) file.
	/// </summary>
	internal class PropFactory
	{
		/// <summary>
		/// Extension test is case-insensitive; any extension starting with ".rc" counts as a
		/// resource file. Pascal is not accepted here even though AttributeWrapper supports it.
		/// </summary>
		public static IProp Create(string filename, ConfigData configData, Logger logger)
		{
			string ext = Path.GetExtension(filename).ToLower();
			if (ext == ".cs" || ext == ".vb" || ext == ".jsl" || ext == ".cpp")
			{
				return new AttributeWrapper(filename, configData, logger);
			}
			else if (ext.StartsWith(".rc"))
			{
				return new RCWrapper(filename, configData, logger);
			}
			return null;
		}
	}
}
