/*
 * Declares contracts for build items: IProjBase reports three version strings, IProject adds pre-
 * and post-build steps, a filename and matching configurations, and IProp applies properties and
 * versions.
 */
using System.Collections.Specialized;
using VisBuildSvr.Interop;

namespace VisBuildDotNET
{
	interface IProjBase
	{
		string GetFileVersion();
		string GetAssemblyVersion();
		string GetProductVersion();
	}

	interface IProject : IProjBase
	{
		// Interface actions
		void PreProcess(Builder builder);
		bool PostProcess(Builder builder);
		// Interface state
		string GetFilename();
		void AddMatchingConfig(string name);
		StringCollection GetMatchingConfigs();
	}

	interface IProp : IProjBase
	{
		bool SetProperties(Builder builder);
		bool SetVersions(Builder builder);
	}
}
