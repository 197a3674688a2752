using System;
using VisBuildSvr.Interop;
using System.IO;
using System.Xml;
using System.Diagnostics;

namespace VisBuildDotNET
{
	/// <summary>
	/// Wrapper around Visual Studio proj file
	/// </summary>
	class VSProjectWrapper : ProjectBase
	{
		/// <summary>
		/// Initializes object with given file
		/// </summary>
		public VSProjectWrapper(string filename, ConfigData configData, string projConfig) : base(filename, configData, projConfig)
		{
			LoadInfo(false);
		}

		/// <summary>
		/// Loads basic info from project file
		/// </summary>
		void LoadInfo(bool configsOnly)
		{
			ResetConfigs();

			XmlDocument doc = new XmlDocument(); // temporary
			doc.Load(LocalFilename);
			IsDotNetCore = IsDotNetCoreProject(doc);
			if (IsDotNetCore)
				ParseDotNetCoreProject(doc, configsOnly);
			else if (IsMSBuildProject(doc))
				ParseMSBuildProject(doc, configsOnly);
			else
				ParseVSNETProject(doc, configsOnly);
		}

		bool IsDotNetCoreProject(XmlDocument doc)
		{
			// An Sdk attribute on the root marks an SDK-style project; this test runs before the
			// MSBuild one because SDK files carry no xmlns.
			return doc.DocumentElement.Name == "Project" && doc.DocumentElement.Attributes["Sdk"] != null;
		}

		bool IsMSBuildProject(XmlDocument doc)
		{
			// Only a namespaced root counts as MSBuild; anything else falls through to the old
			// VS.NET layout.
			return doc.DocumentElement.Name == "Project" && doc.DocumentElement.Attributes["xmlns"] != null;
		}

		public static XmlNamespaceManager MSBuildNSMgr(XmlDocument doc)
		{
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
			// The prefix is bound to whatever namespace the root carries, so queries using
			// "msbuild:" work for any MSBuild namespace URI.
			nsmgr.AddNamespace("msbuild", doc.DocumentElement.NamespaceURI);
			return nsmgr;
		}

		void AddInfoFiles(XmlNode projNode, XmlNamespaceManager nsmgr, string elem)
		{
			XmlNodeList fileNodes = projNode.SelectNodes("msbuild:ItemGroup/msbuild:" + elem, nsmgr);
			if (fileNodes != null) {
				foreach (XmlNode fileNode in fileNodes)
					ProcessFile(XmlUtils.AttrValue(fileNode.Attributes["Include"]));
			}
		}

		string GetConfigName(XmlNode node)
		{
			if (node.Attributes["Condition"] != null) {
				string s = node.Attributes["Condition"].Value;
				int p1 = s.LastIndexOf('\'');
				// With no quote, or only one at the start, p0 is set to p1 and no name is cut
				// out. With "'$(Configuration)|$(Platform)'=='Debug|x64'" the last quoted value
				// "Debug|x64" is returned.
				int p0 = p1 > 0 ? s.LastIndexOf('\'', p1 - 1) : p1;
				if (p1 > p0) {
					return s.Substring(p0 + 1, p1 - p0 - 1);
				}
			}
			// A node with no Condition, or one the quotes cannot be paired in, yields an empty
			// configuration name, which callers still pass on to AddConfig or compare against.
			return "";
		}

		void HandleInheritedOutDir(string propFile, ref string outputDir) 
		{
			if (propFile.Length > 0) {
				// resolve the full path, assume its relative to the proj file
				propFile = Path.Combine(Path.GetDirectoryName(Filename), propFile);

				if (File.Exists(propFile)) // does it exist?
				{
					XmlDocument doc = new XmlDocument(); // temporary
					doc.Load(propFile);

					XmlNamespaceManager nsmgr = MSBuildNSMgr(doc);

					// The first OutDir anywhere in the imported file wins, regardless of any
					// condition on it.
					XmlNode outDirNode = doc.SelectSingleNode("//msbuild:OutDir", nsmgr);
					if (outDirNode != null)
						outputDir = outDirNode.InnerText;
				}
			}
		}

		void UpdateProperties(Builder builder)
		{
			if (IsDotNetCore)
			{
				XmlDocument doc = new XmlDocument(); // temporary
				doc.Load(LocalFilename);
				bool bstate = false;
				string szHeading = "setting properties...";

				// <Project Sdk="Microsoft.NET.Sdk">
				//   <PropertyGroup>    <- from this level
				//     <TargetFramework>netcoreapp2.1</TargetFramework>

				XmlNode nodeProject = doc.DocumentElement;
				// Only the first unconditional-or-not PropertyGroup is edited; properties in later
				// groups are neither found nor updated, so a missing one is appended here.
				XmlNode nodeProjGroup = nodeProject.SelectSingleNode("PropertyGroup");
				if (nodeProjGroup != null)
				{
					for (int i = 0; i < m_config.Properties.Length; ++i)
					{
						string propVal = m_config.Properties[i];
						if (propVal == null)
							continue;
						// AI_PROP_KEY is indexed in step with m_config.Properties, so Properties
						// must not hold more entries than the eight keys.
						XmlNode nodeProp = nodeProjGroup.SelectSingleNode(AI_PROP_KEY[i]);
						if (nodeProp != null)
						{
							string oldPropVal = nodeProp.InnerText;
							if (propVal != oldPropVal)
							{
								m_logger.LogIf(builder, szHeading, ref bstate);
								nodeProp.InnerText = m_config.Properties[i];
							}
						}
						else
						{
							// Add new node
							XmlElement propNode = doc.CreateElement(AI_PROP_KEY[i]);
							propNode.InnerText = propVal;
							m_logger.LogIf(builder, szHeading, ref bstate);
							nodeProjGroup.AppendChild(propNode);
						}
					}
				}

				// bstate turns true on the first logged change, so it doubles as the dirty flag
				// and the file is written only when something changed.
				if (bstate)
					doc.Save(LocalFilename);
			}
		}

		protected override void SetProperties(Builder builder)
		{
			UpdateProperties(builder);
			// The SDK project file is updated first, then the shared handling in the base class
			// runs.
			base.SetProperties(builder);
		}

		const string PVER = "ProductVersion", FVER = "FileVersion", AVER = "AssemblyVersion";

		bool UpdateVersion(string propName, XmlNode grp, bool increment, string version, XmlDocument doc)
		{
			XmlNode pv = grp.SelectSingleNode(propName);
			if (pv != null)
			{
				var pvVal = pv.InnerText;
				if (increment)
				{
					// Only gets written on exit so not an unnecessary write
					pv.InnerText = pvVal.IncrVer(m_config.IncrBuildNum);
					return true;
				}
				else if (version != pvVal)
				{
					// Only gets written on exit so not an unnecessary write
					pv.InnerText = version;
					return true;
				}
			}
			else
			{
				// A missing element is always created with the configured version, even in
				// increment mode, so it counts as a change.
				var pve = doc.CreateElement(propName);
				pve.InnerText = version;
				grp.AppendChild(pve);
				return true;
			}
			return false;
		}

		bool UpdateVersions(Builder builder)
		{
			bool bChanged = false;
			if (IsDotNetCore)
			{
				// Uses same format as MSBuild but does not have a namespace
				// <Project Sdk="Microsoft.NET.Sdk">
				//   <PropertyGroup>    <- from this level
				//     <TargetFramework>netcoreapp2.1</TargetFramework>
				
				XmlDocument doc = new XmlDocument(); // temporary
				doc.Load(LocalFilename);
				
				{
					string sDescr = (m_config.IncrVer ? "incrementing" : "setting") + " version...";
					bool bState = false;

					XmlNode nodeProj = doc.DocumentElement;
					XmlNode nodeProjGroup = nodeProj.SelectSingleNode("PropertyGroup");
					if (nodeProjGroup != null)
					{
						if (m_config.FileVer)
							if (UpdateVersion(FVER, nodeProjGroup, m_config.IncrVer, m_config.Version, doc))
							{ m_logger.LogIf(builder, sDescr, ref bState); bChanged = true; }

						if (m_config.ProductVer)
							if (UpdateVersion(PVER, nodeProjGroup, m_config.IncrVer, m_config.Version, doc))
							{ m_logger.LogIf(builder, sDescr, ref bState); bChanged = true; }

						if (m_config.AssemblyVer)
							if (UpdateVersion(AVER, nodeProjGroup, m_config.IncrVer, m_config.Version, doc))
							{ m_logger.LogIf(builder, sDescr, ref bState); bChanged = true; }

						if (bChanged)
							doc.Save(LocalFilename);
					}
				}
			}

			return bChanged;
		}

		protected override bool SetVersions(Builder builder)
		{
			bool bChanged = UpdateVersions(builder);
			// The result is true if either this file or the base class changed something.
			if (!base.SetVersions(builder))
				return bChanged;
			return true;
		}

		/// <summary>
		/// Parse a .NetCore project settings
		/// </summary>
		void ParseDotNetCoreProject(XmlDocument doc, bool configsOnly)
		{
			// <Project Sdk="Microsoft.NET.Sdk">
			//   <PropertyGroup>    <- from this level
			//     <TargetFramework>netcoreapp2.1</TargetFramework>
			XmlNode projNode = doc.DocumentElement;

			// determine output file name
			XmlNode nameNode = projNode.SelectSingleNode("PropertyGroup[AssemblyName]");
			string sOutFile = Path.GetFileNameWithoutExtension(LocalFilename);
			if (nameNode != null)
				sOutFile = nameNode.SelectSingleNode("AssemblyName").InnerText;

			string targetFrm = "";
			XmlNode tfNode = projNode.SelectSingleNode("PropertyGroup[TargetFramework]/TargetFramework");
			if (tfNode != null && tfNode.InnerText != null)
				targetFrm = tfNode.InnerText;
			// update versions, including product and file
			tfNode = projNode.SelectSingleNode("PropertyGroup[AssemblyVersion]/AssemblyVersion");
			if (tfNode != null && tfNode.InnerText != null)
				SetAssemblyVersion(tfNode.InnerText);

			tfNode = projNode.SelectSingleNode("PropertyGroup[FileVersion]/FileVersion");
			if (tfNode != null && tfNode.InnerText != null)
				SetFileVersion(tfNode.InnerText);

			tfNode = projNode.SelectSingleNode("PropertyGroup[ProductVersion]/ProductVersion");
			if (tfNode != null && tfNode.InnerText != null)
				SetProductVersion(tfNode.InnerText);
			else
			{
				// Version is used for the product version only when ProductVersion is absent.
				tfNode = projNode.SelectSingleNode("PropertyGroup[Version]/Version");
				if (tfNode != null && tfNode.InnerText != null)
					SetProductVersion(tfNode.InnerText);
			}


			// With Dot Net Core you can specify builds for both in one project
			tfNode = projNode.SelectSingleNode("PropertyGroup[TargetFrameworks]/TargetFrameworks");
			if (tfNode != null && tfNode.InnerText != null) {
				string[] split = tfNode.InnerText.Split(new Char[] { ';', ',' });
				// With several TargetFrameworks only the first is used for paths and the
				// extension, replacing any single TargetFramework read above.
				targetFrm = split[0]; // Selects the first one, this would be the base one
			}

			// default output extension
			string sExt = ".dll";
			// The fourth character of a framework moniker decides the default: "net48" has '4'
			// there, so it gets ".exe", while "net5.0" and "netcoreapp3.1" ('5' and 'c') get
			// ".dll". Monikers of three characters or fewer keep ".dll".
			if (targetFrm.Length > 3 && targetFrm[3] < '5')
				sExt = ".exe";

			XmlNode appendTFToPath = projNode.SelectSingleNode("PropertyGroup[AppendTargetFrameworkToOutputPath]/AppendTargetFrameworkToOutputPath");
			// A missing AppendTargetFrameworkToOutputPath means true, matching the SDK default.
			bool bAppendTargetFrameworkToOutputPath = appendTFToPath == null || string.Equals(appendTFToPath.InnerText, "true", StringComparison.CurrentCultureIgnoreCase);

			// Each config section, can also have targetFrm setting hard-coded directory .net4.5.2 etc
			XmlNodeList nodes = projNode.SelectNodes("PropertyGroup[@Condition]");
			foreach (XmlNode node in nodes)
			{
				string sCfg = GetConfigName(node);

				// I put this in because Configuration did not always have bin in its path but OutputPath did
				string sOutDir = Path.Combine("bin", ConfigData.ConfigWithoutPlatform(sCfg));

				string sPT = ""; // Not for dot net core apps
				XmlNode configPTNode = node.SelectSingleNode("PlatformToolset");
				if (configPTNode != null)
					sPT = configPTNode.InnerText;

				// default output path
				XmlNode outputPath = node.SelectSingleNode("OutputPath");
				if (outputPath != null)
				{
					sOutDir = outputPath.InnerText;
					// overrides setting "Configuration"
					sOutDir = ReplaceEnvVars(sOutDir, sOutDir, sOutFile, sCfg, null, sExt /* dotNetCore do not set sExt = string.Empty; since we may append a directory */, string.Empty, string.Empty, sPT);
				}

				// add the dot net core version number for "netcoreapp2.1" obj debug rebuild occurrences (in addition to VS builds)
				string targetDirForFrameworkVerPath = bAppendTargetFrameworkToOutputPath ? Path.Combine(sOutDir, targetFrm) : sOutDir;
				// Example: OutputPath bin\Debug, netcoreapp2.1, name App gives
				// <projdir>\bin\Debug\netcoreapp2.1\App.dll.
				AddConfig(sCfg, Path.Combine(PathEx.GetDirectoryName(LocalFilename), Path.Combine(targetDirForFrameworkVerPath, sOutFile)) + sExt);
			}

			// default settings for configurations not in file
			{
				string targetDirForFrameworkVerPath = bAppendTargetFrameworkToOutputPath ? Path.Combine(@"bin\Debug", targetFrm) : @"bin\Debug";
				// The two default configurations are added after the file's own, for projects that
				// declare none.
				AddConfig("Debug|AnyCPU", Path.Combine(PathEx.GetDirectoryName(LocalFilename), Path.Combine(targetDirForFrameworkVerPath, sOutFile)) + sExt);

				targetDirForFrameworkVerPath = bAppendTargetFrameworkToOutputPath ? Path.Combine(@"bin\Release", targetFrm) : @"bin\Release";
				AddConfig("Release|AnyCPU", Path.Combine(PathEx.GetDirectoryName(LocalFilename), Path.Combine(targetDirForFrameworkVerPath, sOutFile)) + sExt);

				if (!configsOnly) {
					// Parse all files in the directory, excluding bin and obj directories
					ProcessDirectory(PathEx.GetDirectoryName(LocalFilename));
				}
			}

		}

		/// <summary>
		/// Recursive call to process a directory for source files
		/// It ignores bin and obj directories (case insensitive).
		/// </summary>
		void ProcessDirectory(string path)
		{
			string[] files = Directory.GetFiles(path);
			foreach (string file in files)
				ProcessFile(file);

			string[] dirs = Directory.GetDirectories(path);
			foreach (string dir in dirs) {
				// Matching is on the trailing path part only, case-insensitive; a folder named
				// e.g. "mybin" is still scanned.
				if (!dir.ToLower().EndsWith(@"\bin") && !dir.ToLower().EndsWith(@"\obj"))
					ProcessDirectory(dir);
			}
		}

		///<summary>
		///Parse a VS 2010 project settings
		///</summary>
		void ParseMSBuildProject(XmlDocument doc, bool configsOnly)
		{	
			XmlNamespaceManager nsmgr = MSBuildNSMgr(doc);

			XmlNode projNode = doc.DocumentElement;

			// determine output file name
			string sOutFile = Path.GetFileNameWithoutExtension(LocalFilename);

			// default output extension
			// set later if OutputType is library (or if on command-line == ConfigurationType)
			string sExt = ".dll";

			// determine output file name
			XmlNode nameNode = projNode.SelectSingleNode("msbuild:PropertyGroup[msbuild:AssemblyName]", nsmgr);
			if (nameNode != null) {
				sOutFile = nameNode.SelectSingleNode("msbuild:AssemblyName", nsmgr).InnerText;
				// Looks for OutputType in the same PropertyGroup as AssemblyName; any type
				// containing "exe", including "WinExe", gives ".exe", and none keeps ".dll".
				XmlNode typeNode = nameNode.SelectSingleNode("msbuild:OutputType", nsmgr);
				string s = typeNode == null ? "" : typeNode.InnerText.ToLower();
				if (s.IndexOf("exe") >= 0)
					sExt = ".exe";
			}

			// each config section
			XmlNodeList nodes = projNode.SelectNodes("msbuild:PropertyGroup[@Condition]", nsmgr);
				
			// setup configurations
			foreach (XmlNode node in nodes)
			{
				string sOutDir = "";
				string sCfg = GetConfigName(node);
					
				// default extension when linking static libraries (for VS9+; VS7 and VS8 hard-code '.exe')
				XmlNode confTypeNode = node.SelectSingleNode("msbuild:ConfigurationType", nsmgr);
				if (confTypeNode != null) {
					string type = confTypeNode.InnerText.ToLower();
					// sExt is not reset per configuration, so a value set here carries into later
					// configurations lacking ConfigurationType.
					if (type.StartsWith("static"))
						sExt = ".lib";
					else if (type.StartsWith("dynamic"))
						sExt = ".dll";
					else
						sExt = ".exe"; // VS2015 for UWP has this
				}

				string sPT = "";
				XmlNode configPTNode = node.SelectSingleNode("msbuild:PlatformToolset", nsmgr);
				if (configPTNode != null)
					sPT = configPTNode.InnerText;

				XmlNode outputPath = node.SelectSingleNode("msbuild:OutputPath", nsmgr);
				if (outputPath != null)
				{
					sOutDir = outputPath.InnerText;
					sOutDir = ReplaceEnvVars(sOutDir, sOutDir, sOutFile, sCfg, null, sExt, string.Empty, string.Empty, sPT);
					AddConfig(sCfg, Path.Combine(PathEx.GetDirectoryName(LocalFilename), Path.Combine(sOutDir, sOutFile)) + sExt);
				} 
				else 
				{
					// Start flow through logic in case the output directory is hard-coded somewhere
					// There is another OutDir most likely the build is defined below in ImportGroup

					// Output directory
					if (node.SelectSingleNode("msbuild:OutDir", nsmgr) != null)
					{
						sOutDir = node.SelectSingleNode("msbuild:OutDir", nsmgr).InnerText;
					}
					else {
						// route one for VS2010 format   <OutDir ='$(SolutionDir)Release\'>$(ProjectName).dll</OutDir>

						foreach (XmlNode outDir in projNode.SelectNodes("msbuild:PropertyGroup/msbuild:OutDir[@Condition]", nsmgr))
						{
							// Configuration names compare case-insensitively here and in the loops
							// below.
							if (sCfg.ToLower() == GetConfigName(outDir).ToLower()) {
								sOutDir = outDir.InnerText;
								break;
							}
						}

						// route one B for same as above but no namespace specified
						// does not seem to ever mean anything for dot net core above, but may be relevant for hybrid builds
						if (sOutDir.Length == 0) {
							foreach (XmlNode outDir in projNode.SelectNodes("msbuild:PropertyGroup[@Condition]/msbuild:OutDir", nsmgr))
							{
								if (sCfg.ToLower() == GetConfigName(outDir.ParentNode).ToLower()) {
									sOutDir = outDir.InnerText;
									break;
								}
							}
						}

						// route two VS2012 - we are in a loop per configuration, we must find the common file specified for all
						if (sOutDir.Length == 0) 
						{
							// Search for the import node <Import Condition="'$(Configuration)|$(Platform)'=='Debug|Win32'" Project="CommonSettings.props" />
							//    Extract file Project="$(ProjectDir)CommonSettings.props" ... note $(ProjectDir) is the .vcxproj solution location
							//    Load this .props file and search for the <OutDir> tag
							foreach (XmlNode importGroup in projNode.SelectNodes("msbuild:ImportGroup[@Condition]", nsmgr))
							{
								if (sCfg.ToLower() == GetConfigName(importGroup).ToLower())
								{
									// Only an unconditional Import inside the matching ImportGroup
									// is followed, and the search stops at the first.
									XmlNode import = importGroup.SelectSingleNode("msbuild:Import[not(@Condition)]", nsmgr);
									if (import != null && import.Attributes["Project"] != null)
									{
										HandleInheritedOutDir(import.Attributes["Project"].Value, ref sOutDir);
										break;
									}
								}
							}
						}

						// Nothing so far for output directory - find a default
						if (sOutDir.Length == 0) 
						{
							// default for x64, others do not append configurations
							if (ConfigData.PlatformWithoutConfig(sCfg).Equals("x64", StringComparison.InvariantCultureIgnoreCase)) {
								// Example: "Release|x64" gives x64\Release, while "Release|Win32"
								// gives just Release.
								sOutDir = Path.Combine(ConfigData.PlatformWithoutConfig(sCfg), ConfigData.ConfigWithoutPlatform(sCfg));
							} else {
								sOutDir = ConfigData.ConfigWithoutPlatform(sCfg);
							}
						}
					}

					// get output file base name
					XmlNode configNameNode = node.SelectSingleNode("msbuild:TargetName", nsmgr);
					string sOutName = sOutFile;
					if (configNameNode != null)
						sOutName = configNameNode.InnerText;

					// override default extension
					XmlNode configExtNode = node.SelectSingleNode("msbuild:TargetExt", nsmgr);
					string sExts = sExt;
					if (configExtNode != null)
						sExts = configExtNode.InnerText;

					// special handling for output file

					// Record the original value because we are going to use either:
					//   $(OutputPath) - implying we are going to replace $(ProjectName) with sOutName
					//   $(TargetDir)/$(TargetPath)
					//   Or no replacement at all and an absolute path
					string cfgOutFileStr = "";
					XmlNode cfgOutFile = node.SelectSingleNode("msbuild:OutputFile", nsmgr);
					if (cfgOutFile == null)
					{
						// In VS2012 Release.props has a ItemDefinitionGroup section containing OutputFile
						// MyProject/bin/Release/executable.exe

						foreach (XmlNode idg in projNode.SelectNodes("msbuild:ItemDefinitionGroup[@Condition]", nsmgr))
						{
							if (sCfg.ToLower() == GetConfigName(idg).ToLower())
							{
								XmlNode link = idg.SelectSingleNode("msbuild:Link/msbuild:OutputFile", nsmgr);
								if (link != null)
								{
									cfgOutFileStr = link.InnerText;
									break;
								}
							}
						}

						if (cfgOutFileStr.Length == 0)
						{
							// Without any OutputFile the path is built from output directory,
							// target name and extension.
							cfgOutFileStr = "$(OutputPath)$(TargetName)$(TargetExt)";
						}
					}
					else
					{
						cfgOutFileStr = cfgOutFile.InnerText;
					}

					// make path absolute
					// add all config options
					string outPath = ReplaceEnvVars(cfgOutFileStr, sOutDir, sOutFile, sCfg, null, sExt, sOutName, sExts, sPT);
					string sDir = System.IO.Path.GetDirectoryName(Filename);
					// Relative results are resolved against the project folder; an absolute
					// outPath survives the combine unchanged.
					AddConfig(sCfg, Path.Combine(sDir, outPath));

				}
			}
		
			// get source code/resource file names
			if (!configsOnly) {
				AddInfoFiles(projNode, nsmgr, "Compile");
				AddInfoFiles(projNode, nsmgr, "ClCompile");
				AddInfoFiles(projNode, nsmgr, "ResourceCompile");
			}
		}

		///<summary>
		///Parse a VS 7.1 or 8 project settings
		///</summary>
		void ParseVSNETProject(XmlDocument doc, bool configsOnly)
		{
			// for file references
			XmlNode projNode = doc.DocumentElement.FirstChild;

			// determine output file name
			XmlNode settings = projNode.SelectSingleNode("Build/Settings");
			// Old VS.NET files put output name and type as attributes on Build/Settings; any
			// OutputType other than "Library" is treated as an executable.
			string sOutFile = settings.Attributes["AssemblyName"].Value +
				((settings.Attributes["OutputType"].Value == "Library") ? ".dll" : ".exe");

			// add all config options
			XmlNodeList nodes = settings.SelectNodes("Config");
			foreach (XmlNode node in nodes)
			{
				string sCfg = node.Attributes["Name"].Value;
				AddConfig(sCfg, Path.Combine(PathEx.GetDirectoryName(LocalFilename),
					Path.Combine(node.Attributes["OutputPath"].Value.TrimStart('"').TrimEnd('"'),
					sOutFile)));
			}

			// get source code/resource file names
			if (!configsOnly) {
				XmlNodeList nl = projNode.SelectSingleNode("Files/Include").ChildNodes;
				for (int i = 0; i < nl.Count; i++) {
					if (nl[i].Attributes != null) {
						// determine file type/content
						string sName = "";
						XmlNode attr = nl[i].Attributes["Link"];
						if (attr != null)
							sName = attr.Value;
						else if (nl[i].Attributes["RelPath"] != null)
							sName = nl[i].Attributes["RelPath"].Value.TrimStart('"').TrimEnd('"');

						ProcessFile(sName);
					}
				}
			}
		}

		protected override bool SetTargetDir(Builder builder)
		{
			// updating an existing URL project files doesn't work
			if (PathEx.IsURI(LocalFilename)) {
				m_logger.LogIf(builder, "Not setting output directory (cannot update URI files)...");
				return false;
			}

			Debug.Assert(m_config != null);
			XmlDocument doc = new XmlDocument(); // temporary
			doc.Load(LocalFilename);
			bool bChanged = false;
			if (IsMSBuildProject(doc) || IsDotNetCoreProject(doc)) {
				XmlNamespaceManager nsmgr = MSBuildNSMgr(doc);
				XmlNodeList listPropNode = doc.DocumentElement.SelectNodes("msbuild:PropertyGroup[@Condition]", nsmgr);
				foreach (XmlNode propNode in listPropNode) {
					string sCfg = GetConfigName(propNode);
					// Only configurations selected for this build are rewritten.
					if (!ConfigMatches(sCfg))
						continue;

					// In VS2010 this is hard-connected via ConfigurationType and OutputPath however VS2017 appears to allow .props files
					// to implicitly set the output directory based on a neatly named key such as:
					//
					//    Microsoft.VisualC.CppCommonProject   which contains <OutDir>ProjectName\$(Platform)c\$(Configuration)\</OutDir>
					//                                         but you can simply change to <OutDir>bin\$(Configuration)\</OutDir> etc

					XmlNode node = propNode.SelectSingleNode("msbuild:OutputPath", nsmgr);
					if (node != null) {
						// In VS2010 this is the only setting
						if (node.InnerText != m_config.TargetDir) {
							m_logger.LogIf(builder, "Updating output directory for " + sCfg + " configuration...");
							node.InnerText = m_config.TargetDir;
							bChanged = true;
						}
					} else {
						node = propNode.SelectSingleNode("msbuild:OutDir", nsmgr);
						if (node != null) {
							if (node.InnerText != m_config.TargetDir) {
								m_logger.LogIf(builder, "Updating output directory for " + sCfg + " configuration...");
								node.InnerText = m_config.TargetDir;
								bChanged = true;
							}
						} else {
							// Perhaps this is specified at the xxx.proj subcomponent level such as
							// <PropertyGroup Condition="'$(Configuration)|$(Platform)'=='Debug|Win32'">
							//  <OutDir>$(SolutionDir)Debug\</OutDir>

							XmlNodeList listOutDir = doc.DocumentElement.SelectNodes("msbuild:PropertyGroup/msbuild:OutDir[@Condition]", nsmgr);
							foreach (XmlNode nodeOut in listOutDir) {
								if (ConfigMatches(GetConfigName(nodeOut))) {
									if (nodeOut.InnerText != m_config.TargetDir) {
										m_logger.LogIf(builder, "Updating output directory for " + sCfg + " configuration...");
										nodeOut.InnerText = m_config.TargetDir;
										bChanged = true;
									}
								}
							}
						}
					}
				}
			} else {
				// for file references
				XmlNodeList settings = doc.DocumentElement.FirstChild.SelectSingleNode("Build/Settings").SelectNodes("Config");
                foreach (XmlNode setting in settings)
				{
					string sCfg = setting.Attributes["Name"].Value;
					if (ConfigMatches(sCfg)) {
						if (setting.Attributes["OutputPath"].Value != m_config.TargetDir) {
							m_logger.LogIf(builder, "Updating output directory for " + sCfg + " configuration...");
							setting.Attributes["OutputPath"].Value = m_config.TargetDir;
							bChanged = true;
						}
					}
				}
			}

			// save updated file
			if (bChanged) {
				SaveXmlDocument(doc, LocalFilename, m_config.ReadOnly);
				// Configurations are reloaded after saving so output paths reflect the new
				// directory; source files are not re-read.
				LoadInfo(true);
			}

			return bChanged;
		}

		protected override void SetBaseAddr(Builder builder)
		{
			bool bstate = false;

			// updating an existing URL project files doesn't work
			if (PathEx.IsURI(LocalFilename)) {
				m_logger.LogIf(
					builder,
					"Not setting base address (cannot update URI files)...",
					ref bstate);
				return;
			}

			// determine base address
			bool bRandom = (m_config.BaseAddr.Length == 0);
			string sBaseAddr = (bRandom ? RandomAddress().ToString() :
				(int.Parse(m_config.BaseAddr, System.Globalization.NumberStyles.HexNumber) << 16).ToString());

			// update base addresses
			XmlDocument doc = new XmlDocument();
			doc.Load(LocalFilename);
			if (IsMSBuildProject(doc))
				return; // these store base address in debug .rc only form

			// for file references
			XmlNodeList settings = doc.DocumentElement.FirstChild.SelectNodes("Build/Settings/Config");
			bool bChanged = false;
			if (settings != null) {
                foreach (XmlNode setting in settings)
				{
					// add the attribute if it doesn't exist
					XmlAttribute attr = setting.Attributes["BaseAddress"];
					if (attr == null) {
						attr = doc.CreateAttribute("BaseAddress");
						setting.Attributes.Append(attr);
					}

					// Do not change if not needed since this will trigger a out-of-date build
					// 285212672 = MSVC8 base default value
					if ((bRandom && ((attr.Value.Length == 0) || (attr.Value == "285212672"))) ||
						(!bRandom && (sBaseAddr != attr.Value))) {
						bChanged = true;
						m_logger.LogIf(
							builder,
							"setting base address...",
							ref bstate);
						attr.Value = sBaseAddr;
					}
				}
			}

			// save updated file
			if (bChanged)
				SaveXmlDocument(doc, LocalFilename, m_config.ReadOnly);
		}

		/// <summary>
		/// Order must match m_config.Properties, which UpdateProperties indexes in parallel.
		/// </summary>
		static readonly string[] AI_PROP_KEY = { "Description", "Company", "Title", "Copyright",
									   "Trademark", "Product", "Configuration", "Culture" };


		//
		// Dot Net Core Project File
		//

		private bool IsDotNetCore = false;

		//
		// Dot Net Core Info at https://docs.microsoft.com/en-gb/dotnet/core/tools/csproj
		//


	}
}
