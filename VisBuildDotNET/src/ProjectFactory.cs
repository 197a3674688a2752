/*
 * Chooses a project wrapper by file extension, compared in lower case, and returns null for any
 * other extension so that callers can fall back to another factory.
 */
using System;
using System.IO;

namespace VisBuildDotNET
{
	/// <summary>
	/// Builds proj (C#, VB) or vcproj (C++) file.
	/// </summary>
	internal class ProjectFactory
	{
		public static IProject Create(string filename, ConfigData configData, string configName)
		{
			string ext = Path.GetExtension(filename).ToLower();
			if (ext == ".vcproj" || ext == ".icproj" || ext == ".vfproj")
			{
                return new VCProjectWrapper(filename, configData, configName);
			}
			else if (ext == ".vdproj")
			{
				return new VDProjectWrapper(filename, configData, configName);
			}
			else if (ext == ".csproj" || ext == ".vbproj" || ext == ".vjsproj" || ext == ".oxygene" || ext == ".csdproj" || ext == ".vbdproj" || ext == ".wixproj" || ext == ".wdproj" || ext == ".vcxproj" || ext == ".fsproj" || ext == ".dbproj" || ext == ".lsproj" || ext == ".lsxproj" || ext == ".sqlproj" || ext == ".pyproj" || ext == ".modelproj" || ext == ".isproj" )
			{
				return new VSProjectWrapper(filename, configData, configName);
			}
            // These are all support or service project types.
			else if (ext == ".dwproj" || ext == ".rptproj" || ext == ".dtproj")
			{
                return new ServiceProjectWrapper(filename, configData, configName);
			}
			return null;
		}
	}
}
