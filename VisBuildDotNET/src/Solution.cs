/*
 * Loads a Visual Studio solution or a single project file, records which projects and
 * configurations match the requested solution configuration, then drives pre-processing,
 * command-line builds and post-processing through a Builder. The constructor detects a version
 * string (m_verStr) from the solution header or the project XML, then fills m_projects and
 * m_solCfgs. Process runs PreProcess, Build and PostProcess in that order. Build picks devenv,
 * MSBuild or VCBuild through CompilerExe, whose lookups depend on m_verStr, adds the switches for
 * that tool and runs one command per matching configuration. PostProcess can start a second build
 * pass when a project reports that it changed its file.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using Microsoft.Win32;
using VisBuildSvr.Interop;

namespace VisBuildDotNET
{
	/// <summary>
	/// The constructor does all the file parsing and throws on a missing file, an unmatched
	/// configuration or an unsupported single project, so Process can rely on parsing being
	/// finished.
	/// </summary>
	internal class Solution
	{
		/// <summary>
		/// Command-line options for this run; the code here only reads it.
		/// </summary>
		ConfigData m_config;

        /// <summary>
        /// return whether 64bit process
        /// </summary>
        /// <returns>if 64 bit returns true, else false</returns>
        static private bool Is64BitProcess()
        {
            // this process is running as 64 bit if the address space is 64 bits
            return (IntPtr.Size == 8);
        }

        /// <summary>
        /// return the registry location of 32 bit programs
        /// </summary>
        /// <returns>if 64 bit process, Wow6432Node, else ""</returns>
        static private string SubKey32()
        {
            // A 64-bit process reads the 64-bit registry view, where keys of 32-bit programs sit
            // under Wow6432Node. A 32-bit process is redirected there already, so it gets an empty
            // insert. LocateDevEnvByVer and LocateVCBuild use this.
            if (!Is64BitProcess()) return "";
            return "\\Wow6432Node";
        }

		/// <summary>
		/// Maps a project file path to its IProject. SortedList keeps the entries ordered by path,
		/// so pre- and post-processing visit projects in key order. IndexOfKey lets LoadProjects
		/// detect a project already created from an earlier configuration line.
		/// </summary>
		SortedList m_projects = new SortedList();
		/// <summary>
		/// Solution configuration names, such as "Debug|Win32", that ConfigMatches accepted; Build
		/// runs one command per entry. For a single project this holds the project's own matching
		/// configurations instead.
		/// </summary>
		StringCollection m_solCfgs = new StringCollection();
		/// <summary>
		/// False when the constructor was given a project file rather than a .sln; the devenv
		/// command line then may add /project and strip a trailing |Win32.
		/// </summary>
		bool m_isSLN = true;
		/// <summary>
		/// Version string such as "9.0" or "16.0" taken from the solution header or project XML.
		/// GetVSNetVer maps it to a VSNetVersion, and Build overwrites it for upgrades. It stays
		/// empty when no version can be detected.
		/// </summary>
		string m_verStr = "";

		public Solution(ConfigData config, Builder builder)
		{
			m_config = config;

			// Version detection runs before the existence check. File.Exists is false for a URI,
			// so a project addressed by URL keeps an empty m_verStr.
			if (File.Exists(m_config.Filename))
			{
				string ext = Path.GetExtension(m_config.Filename).ToLower();
				if (ext == ".sln")
				{
					m_verStr = GetSolutionVerString(m_config.Filename);
				}
				else if (m_config.BuildType != ConfigData.BuildTypeEnum.Upgrade || (ext != ".dsp" && ext != ".dsw"))
				{
					// Reached for any non-.sln file except a .dsp or .dsw being upgraded. That
					// case keeps m_verStr empty, so the upgrade locates devenv without a version.
					m_verStr = GetProjectVerString(m_config.Filename);
				}
			}

			// URIs pass through without a file check; local paths must exist.
			if (!PathEx.IsURI(m_config.Filename) && !File.Exists(m_config.Filename))
			{
				throw new FileNotFoundException("Project/solution file " + m_config.Filename + " does not exist");
			}

			if (Path.GetExtension(m_config.Filename).ToLower() == ".sln")
			{
				LoadProjects(builder);
			}
			else
			{
				// A single project is created directly with the requested solution configuration.
				// GetMatchingConfigs then supplies the configuration list that the build loop
				// iterates.
				IProject project = ProjectFactory.Create(m_config.Filename, m_config, m_config.SolutionConfig);
				m_isSLN = false;
				if (project != null)
				{
					m_projects.Add(m_config.Filename, project);
					m_solCfgs = project.GetMatchingConfigs();
					// An empty list means nothing would be built, so construction fails instead.
					if (m_solCfgs.Count == 0)
					{
						throw new ArgumentException("Configuration '" + m_config.SolutionConfig
							+ "' not found.");
					}
				}
				else if (m_config.BuildType != ConfigData.BuildTypeEnum.Upgrade)
				{
					// Upgrade tolerates a null project and leaves m_projects empty, since the
					// upgrade command only needs the file name. Every other build type requires a
					// supported project.
					throw new ArgumentException("Unsupported project type");
				}
			}
		}

		/// <summary>
		/// Reads the .sln line by line as a small state machine. slnConfigSec and prjConfigSec mark
		/// which GlobalSection is open, and any other line is tested as a Project(...) entry.
		/// Project entries fill the local GUID-to-path table, which the project-configuration lines
		/// look up. A configuration line whose GUID has no Project entry read before it finds no
		/// path and is skipped.
		/// </summary>
		private void LoadProjects(Builder builder)
		{
			// VS 2005 and later .sln format:
			// Global section 'SolutionConfigurationPlatforms' lists possible
			// solution configurations
			// Global section 'ProjectConfigurationPlatforms' lists percentages
			// for matching project configurations for each project GUID.
			// Section 'Projects' lists mapping of project GUID to project file.

			String ln;
			bool slnConfigSec = false;
			bool prjConfigSec = false;
			// Matches a line like "Debug|Win32 = Debug|Win32": id is the text before the first
			// space and name is the rest. An id of Description is excluded below.
			Regex rxSlnCfg = new Regex(@"\s*(?<id>[^ ]*)\s*=\s*(?<name>.*)");
			// Only lines ending in .Build.0 match, so ActiveCfg lines are ignored. For example,
			// "{AB12}.Release|x64.Build.0 = Release|x64" gives prjguid AB12, solcfg Release|x64
			// and cfgname Release|x64.
			Regex rxPrjCfg = new Regex(@"\{(?<prjguid>[^}]+)\}\.(?<solcfg>.*)\.Build\.0\s*=\s*(?<cfgname>.*)");
			// Captures the project name, the file path and the project GUID from a Project(...)
			// line. GUIDs are captured without braces, the same form rxPrjCfg's prjguid uses.
			Regex rxPrj = new Regex(@"Project\(""\{(?<typeguid>[^}]+)\}""\)\s*=\s*""(?<prjname>[^""]+)"",\s*""(?<fname>[^""]+)"",\s*""\{(?<prjguid>[^}]+)\}""");
			// Local map from GUID (without braces) to resolved project path, filled from Project
			// lines and from .etp references.
			Hashtable projects = new Hashtable();
			StreamReader reader = File.OpenText(m_config.Filename);
			try
			{
				while ((ln = reader.ReadLine()) != null)
				{
					// check if this starts a section
					if (ln.IndexOf("GlobalSection(SolutionConfiguration") >= 0)
					{
						// Section headers are found by substring, so both SolutionConfiguration
						// and SolutionConfigurationPlatforms open this state.
						slnConfigSec = true;
						continue;
					}
					// Likewise matches both ProjectConfiguration and
					// ProjectConfigurationPlatforms.
					if (ln.IndexOf("GlobalSection(ProjectConfiguration") >= 0)
					{
						prjConfigSec = true;
						continue;
					}
					// check if this ends a section
					if (ln.IndexOf("EndGlobalSection") >= 0)
					{
						// must have found at least one solution configuration in solution configs section
						if (slnConfigSec && m_solCfgs.Count == 0)
						{
							throw new ArgumentException("Solution configuration '" + m_config.SolutionConfig
								+ "' not found.");
						}
						// Each EndGlobalSection clears both flags, including the ends of unrelated
						// sections, so the next line is again tested as a possible Project entry.
						slnConfigSec = false;
						prjConfigSec = false;
						continue;
					}

					// test each type of section
					if (slnConfigSec)
					{
						Match match = rxSlnCfg.Match(ln);
						if (match.Success)
						{
							if (match.Groups["id"].Value != "Description")
							{
								String cfg = match.Groups["name"].Value;
								// Names are appended without a duplicate check; Build skips a
								// repeated name through builtConfigs.
								if (m_config.ConfigMatches(cfg))
								{
									m_solCfgs.Add(cfg);
								}
							}
						}
					}
					else if (prjConfigSec)
					{
						// line is in form "{<prj-guid>}.<solcfg>.Build.0 = <cfg>|<platform>
						Match match = rxPrjCfg.Match(ln);
						if (match.Success)
						{
							// check if solution config name matches configuration
							String cfg = match.Groups["solcfg"].Value;
							// The solution-configuration part selects the line. cfgname, the
							// project's own configuration, may differ, e.g. solution Debug|Mixed
							// Platforms mapping to project Debug|Win32.
							if (m_config.ConfigMatches(cfg))
							{
								String projFile = (String)projects[match.Groups["prjguid"].Value];
								if (projFile != null)
								{
									// The first matching line for a file creates the project with
									// that configuration. Later lines for the same file only add
									// their cfgname to the existing instance.
									int idxPrj = m_projects.IndexOfKey(projFile);
									if (idxPrj < 0)
									{
										try
										{
											// create the project instance
											IProject project = ProjectFactory.Create(projFile, m_config, match.Groups["cfgname"].Value);
											if (project != null)
											{
												m_projects.Add(projFile, project);
											}
											else
											{
												// An unsupported type is logged at diagnostic level
												// and left out of m_projects, so a later line for
												// the same file calls ProjectFactory.Create again.
												builder.LogMessage2("Not loading info for project file '" + projFile + "' (unsupported project type)",
													LogLevelEnum.vbldLogLevelDiagnostic, StepStatusEnum.vbldStepStatSucceeded, true);
											}
											// go to next project configuration line
											continue;
										}
										catch (Exception e)
										{
											// report pre-processing error, but continue anyway
											builder.LogMessage2("Error loading info for project file '" + projFile
												+ "': " + e.Message, LogLevelEnum.vbldLogLevelNormal,
												StepStatusEnum.vbldStepStatNone, true);
										}
									}
									else
									{
										((IProject)m_projects.GetByIndex(idxPrj)).AddMatchingConfig(match.Groups["cfgname"].Value);
									}
								}
							}
						}
					}
					else
					{
						// line is in form "Project("{<parent-guid>}") = "<shortname>", "<path>", "{<guid>}""
						Match match = rxPrj.Match(ln);
						if (match.Success)
						{
							string guid = match.Groups["prjguid"].Value;
							// Environment variables in the path are expanded first. A relative
							// path is then resolved against the solution's folder; a URI goes
							// through VirDir instead.
							string filename = ConvertProjectPath(Environment.ExpandEnvironmentVariables(match.Groups["fname"].Value),
								Path.GetDirectoryName(m_config.Filename));
							// .etp entries are expanded into the projects they reference rather
							// than stored themselves.
							if (Path.GetExtension(filename).ToLower() == ".etp")
							{
								LoadETPInfo(filename, projects);
							}
							else
							{
								// Hashtable.Add throws ArgumentException when the GUID is already
								// present, and that exception leaves the constructor.
								projects.Add(guid, filename);
							}
						}
					}
				}
			}
			finally
			{
				// Closing in finally releases the file even when a configuration error is thrown
				// mid-read.
				reader.Close();
			}
		}

		/// <summary>
		/// Reads an XML project list and adds each referenced project's GUID and path to projects.
		/// It recurses into nested .etp files, with paths relative to the folder of the containing
		/// file. References without a GUIDPROJECTID element are skipped.
		/// </summary>
		private void LoadETPInfo(string filename, Hashtable projects)
		{
			string path = Path.GetDirectoryName(filename);
			XmlDocument doc = new XmlDocument();
			doc.Load(filename);
			XmlNodeList references = doc.DocumentElement.SelectNodes("GENERAL/References/Reference");
			// XPath element names are case-sensitive, so the upper-case REFERENCES spelling is
			// tried when the mixed-case one finds nothing.
			if (references.Count == 0)
			{
				references = doc.DocumentElement.SelectNodes("GENERAL/REFERENCES/Reference");
			}
			foreach (XmlNode reference in references)
			{
				XmlNode node = reference.SelectSingleNode("GUIDPROJECTID");
				if (node != null)
				{
					string guidNode = node.InnerXml;
					// Each reference that has a GUID is expected to have a FILE element as well.
					string relativeName = (Environment.ExpandEnvironmentVariables
						(reference.SelectSingleNode("FILE").InnerXml));
					if (Path.GetExtension(relativeName).ToLower() == ".etp")
					{
						LoadETPInfo(Path.Combine(path, relativeName), projects);
					}
					else
					{
						// Drops the first and last characters, e.g. "{1A2B}" becomes "1A2B", the
						// form that rxPrjCfg captures. A duplicate GUID makes Hashtable.Add throw.
						projects.Add(guidNode.Substring(1, guidNode.Length - 2),
							ConvertProjectPath(relativeName, path));
					}
				}
			}
		}

		/// <summary>
		/// Resolves a project path from a solution or .etp entry. URIs are converted by
		/// VirDir.ConvertURI and anything else is combined with basePath. Path.Combine returns
		/// filename unchanged when it is already rooted.
		/// </summary>
		public static string ConvertProjectPath(string filename, string basePath)
		{
			if (PathEx.IsURI(filename))
			{
				return VirDir.ConvertURI(filename);
			}
			else
			{
				return Path.Combine(basePath, filename);
			}
		}

		/// <summary>
		/// Runs the phases in order and returns the first status that is not Succeeded. With
		/// NoBuild set, only PreProcess runs. Upgrade never post-processes. Otherwise a failed
		/// build still post-processes when the PostProcess option is set, but the Failed status is
		/// the one returned.
		/// </summary>
		public StepStatusEnum Process(Builder builder)
		{
			StepStatusEnum status = PreProcess(builder);
			if(!m_config.NoBuild && status == StepStatusEnum.vbldStepStatSucceeded)
			{
				status = Build(builder, true);
				if (m_config.BuildType != ConfigData.BuildTypeEnum.Upgrade)
				{
					if (status == StepStatusEnum.vbldStepStatSucceeded)
					{
						status = PostProcess(builder);
					}
					else if (status == StepStatusEnum.vbldStepStatFailed && m_config.PostProcess)
					{
						// post-process even if build failed
						PostProcess(builder);
					}
				}
			}
			return status;
		}

		/// <summary>
		/// Lets each project rewrite its file before building, but only when an option that edits
		/// project files is set; otherwise it returns Succeeded without touching anything. builder
		/// may be null, so each use of it is guarded. The first exception is logged, stops the loop
		/// and returns Failed. A cancelled builder returns Aborted after the current project.
		/// </summary>
		private StepStatusEnum PreProcess(Builder builder)
		{
			// only pre-process with these options that affect the project file
			if (m_config.SetBaseAddr || m_config.SetAttr || m_config.HasProperties
				|| m_config.SetVer || m_config.IncrVer || m_config.TargetDir.Length > 0)
			{
				// The heading is logged only when a build will follow.
				if (!m_config.NoBuild && builder != null)
				{
					builder.LogMessage("Pre-processing...", true);
				}
				IList prjs = m_projects.GetValueList();
				for (int i = 0; i < prjs.Count; i++)
				{
					IProject project = (IProject)prjs[i];
					try
					{
						project.PreProcess(builder);
						if(builder != null && builder.Status == BuildStatusEnum.vbBuildStatusCancelled)
						{
							return StepStatusEnum.vbldStepStatAborted;
						}
					}
					catch(Exception e)
					{
						if (builder != null)
						{
							builder.LogMessage2("Error pre-processing project file '" + project.GetFilename()
								+ "': " + e.Message, LogLevelEnum.vbldLogLevelError,
								StepStatusEnum.vbldStepStatFailed, true);
						}
						return StepStatusEnum.vbldStepStatFailed;	// stop trying to pre-process project files
					}
				}
			}
			return StepStatusEnum.vbldStepStatSucceeded;
		}

		/// <summary>
		/// Runs a single command for an upgrade, or one per entry of m_solCfgs, stopping at the
		/// first status that is not Succeeded. builtConfigs is new on each call, so the second pass
		/// started by PostProcess builds every configuration again.
		/// </summary>
		private StepStatusEnum Build(Builder builder, bool useForceFlag)
		{
			StringCollection builtConfigs = new StringCollection();
			if (m_config.BuildType == ConfigData.BuildTypeEnum.Upgrade)
			{
				// upgrade project file and update .sln file, but don't upgrade project
				// files (since some projects may not be upgraded if configs do not match)
                if (m_config.SetAttr)
                {
                    // With SetAttr, the solution and each loaded project file are made writeable
                    // before the upgrade rewrites them.
                    FileEx.MakeWriteable(m_config.Filename);
                    IList prjs = m_projects.GetValueList();
                    for (int i = 0; i < prjs.Count; i++)
                    {
                        IProject project = (IProject)prjs[i];
                        FileEx.MakeWriteable(project.GetFilename());
                    }
                }
				// Upgrade passes an empty configuration, so no configuration argument is added to
				// the devenv line.
				return Build(builder, useForceFlag, "", builtConfigs);
			}
			else
			{
				for (int i = 0; i < m_solCfgs.Count; i++)
				{
					StepStatusEnum status = Build(builder, useForceFlag,
						m_solCfgs[i], builtConfigs);
					if (status != StepStatusEnum.vbldStepStatSucceeded)
					{
						return status;
					}
				}
				return StepStatusEnum.vbldStepStatSucceeded;
			}
		}

		/// <summary>
		/// Wraps the text in double quotes and escapes embedded quotes when it contains a space or
		/// '|'. For example, Debug|Win32 becomes "Debug|Win32", while /p:Configuration=Release is
		/// left as is.
		/// </summary>
		private string QuoteParam(string s)
		{
			if (s.IndexOfAny(" |".ToCharArray()) >= 0)
			{
				s = s.Replace("\"", "\\\"");
				s = '"' + s + '"';
			}
			return s;
		}

		/// <summary>
		/// Appends MSBuild switches to cmd. Rebuild maps to /t:rebuild only when useForceFlag is
		/// set. On PostProcess's second pass it falls through every branch, no /t: switch is added,
		/// and MSBuild runs its default target.
		/// </summary>
		private void GenMSBuildCmdLine(ref string cmd, bool useForceFlag, string config)
		{
			// use /target switch
			if (useForceFlag && m_config.BuildType == ConfigData.BuildTypeEnum.Rebuild)
			{
				cmd += " /t:rebuild";
			}
			else if (m_config.BuildType == ConfigData.BuildTypeEnum.Clean)
			{
				cmd += " /t:clean";
			}
			else if (m_config.BuildType == ConfigData.BuildTypeEnum.Deploy)
			{
				cmd += " /t:publish";
			}
			else if (m_config.BuildType == ConfigData.BuildTypeEnum.WebPublish)
			{
				cmd += " /t:webpublish";
			}
			else if (m_config.BuildType == ConfigData.BuildTypeEnum.Package)
			{
				cmd += " /t:package";
			}

			// use /property switches to specify configuration and platform
			string platform = "";
			// Splits at the first '|': "Release|x64" gives Configuration=Release and Platform=x64.
			// An index of 0 (a leading bar) or -1 leaves the whole string as the configuration.
			int cfgIdx = config.ToLower().IndexOf("|");
			if (cfgIdx > 0)
			{
				platform = config.Substring(cfgIdx + 1);
				config = config.Substring(0, cfgIdx);
			}
			// QuoteParam wraps the whole switch when the value holds a space, e.g.
			// /p:Configuration=My Release ends up in quotes.
			cmd += " " + QuoteParam("/p:Configuration=" + config);
			if (platform.Length > 0)
			{
				cmd += " " + QuoteParam("/p:Platform=" + platform);
			}

			// use /verbosity switch
			if (m_config.LogLevel > 0)
			{
				// LogLevel 1 to 5 selects quiet through diagnostic. Any other value adds no /v
				// switch, which leaves MSBuild's default verbosity.
				switch (m_config.LogLevel)
				{
					case 1: cmd += " /v:quiet"; break;
					case 2: cmd += " /v:minimal"; break;
					case 3: cmd += " /v:normal"; break;
					case 4: cmd += " /v:detailed"; break;
					case 5: cmd += " /v:diagnostic"; break;
				}
			}

			// use /maxcpucount switch
			if (GetVSNetVer() >= VSNetVersion.v2008)
			{
				// The >= test relies on VSNetVersion's declaration order. /maxcpucount alone lets
				// MSBuild choose the count, and a MaxCPU value appends ":N" to set it.
				cmd += " /maxcpucount";
				if (m_config.MaxCPU.Length > 0)
				{
					cmd += ":" + m_config.MaxCPU;
				}
			}
		}

		/// <summary>
		/// Appends devenv switches. Unlike the MSBuild case, a Rebuild without useForceFlag, and
		/// any type not listed (such as WebPublish or Package), end up as /build. Upgrade maps to
		/// /upgrade.
		/// </summary>
		private void GenDevEnvCmdLine(ref string cmd, bool useForceFlag, string config)
		{
			if (useForceFlag && m_config.BuildType == ConfigData.BuildTypeEnum.Rebuild)
			{
				cmd += " /rebuild";
			}
			else if (m_config.BuildType == ConfigData.BuildTypeEnum.Clean)
			{
				cmd += " /clean";
			}
			else if (m_config.BuildType == ConfigData.BuildTypeEnum.Deploy)
			{
				cmd += " /deploy";
			}
			else if (m_config.BuildType == ConfigData.BuildTypeEnum.Upgrade)
			{
				cmd += " /upgrade";
			}
			else
			{
				cmd += " /build";
			}

			if (!m_isSLN && GetVSNetVer() < VSNetVersion.v2005)
			{
				if (Path.GetExtension(m_config.Filename).ToLower() == ".vcproj" ||
					Path.GetExtension(m_config.Filename).ToLower() == ".icproj")
				{
					// Pre-2005 single .vcproj or .icproj builds drop a trailing platform. In
					// "Debug|Win32", "|win32" sits at index 5, which equals 11 - 6, so the result
					// is "Debug". Because the search runs on a lower-cased copy, any casing of
					// Win32 is removed, but only when it ends the string.
					int cfgIdx = config.ToLower().IndexOf("|win32");
					if (cfgIdx > 0 && cfgIdx == config.Length - 6)
					{
						config = config.Substring(0, cfgIdx);
					}
				}
			}
			// An empty config, as in an upgrade, adds no configuration argument.
			if (config.Length > 0)
			{
				cmd += " " + QuoteParam(config);
			}
			// For a project file, ProjFlag adds /project with the file name after the
			// configuration.
			if (!m_isSLN && m_config.ProjFlag)
			{
				cmd += " /project " + QuoteParam(m_config.Filename);
			}
		}

		/// <summary>
		/// VCBuild gets only the rebuild or clean switch plus the configuration. The configuration
		/// is appended even when it is empty.
		/// </summary>
		private void GenVCBuildCmdLine(ref string cmd, bool useForceFlag, string config)
		{
			if (useForceFlag && m_config.BuildType == ConfigData.BuildTypeEnum.Rebuild)
			{
				cmd += " /rebuild";
			}
			else if (m_config.BuildType == ConfigData.BuildTypeEnum.Clean)
			{
				cmd += " /clean";
			}
			cmd += " " + QuoteParam(config);
		}

		/// <summary>
		/// Builds one configuration. It chooses the executable, infers the compiler kind from its
		/// path, adds the tool-specific switches, then runs the command through
		/// builder.RunProgramEx. With a null builder nothing is run and Succeeded is returned.
		/// </summary>
		private StepStatusEnum Build(Builder builder, bool useForceFlag, string config, StringCollection builtConfigs)
		{
			// For upgrades, m_verStr is advanced one step so CompilerExe looks for the next newer
			// devenv, e.g. "15.0" (v2017) becomes "16.0". GetVSNetVer() is re-read at each check
			// and the checks run newest first, so a value just set (here v2019) matches no later
			// check. A "17.0" string matches none of them and is kept.
			if (m_config.BuildType == ConfigData.BuildTypeEnum.Upgrade && GetVSNetVer() != VSNetVersion.Unknown)
			{
				// get version string for this .NET version
                if (GetVSNetVer() == VSNetVersion.v2019)
                    m_verStr = "17.0";
                if (GetVSNetVer() == VSNetVersion.v2017)
                    m_verStr = "16.0";
                if (GetVSNetVer() == VSNetVersion.v2015)
                    m_verStr = "15.0";
                if(GetVSNetVer() == VSNetVersion.v2013)
                    m_verStr = "14.0";
                if(GetVSNetVer() == VSNetVersion.v2012)
                    m_verStr = "12.0";
                if(GetVSNetVer() == VSNetVersion.v2010)
                    m_verStr = "11.0";
                else if(GetVSNetVer() == VSNetVersion.v2008)
                    m_verStr = "10.0";
                else if (GetVSNetVer() < VSNetVersion.v2005)
					m_verStr = "8.0";
				else if (GetVSNetVer() == VSNetVersion.v2005)
					m_verStr = "9.0";
			}
			// Upgrade forces devenv through CompilerExe. The path is quoted if it contains a
			// space.
			string cmd = QuoteParam(CompilerExe(m_config.BuildType ==
				ConfigData.BuildTypeEnum.Upgrade, builder));
			// The compiler kind comes from the executable path, so a Location naming any other
			// program is treated as devenv. For an upgrade, compiler stays DevEnv.
			BuildCompiler compiler = BuildCompiler.DevEnv;
			if (m_config.BuildType != ConfigData.BuildTypeEnum.Upgrade)
			{
				// The quoted path still contains the backslash-prefixed name; for example, a path
				// containing \MSBuild\15.0\Bin matches \msbuild once lower-cased.
				if (cmd.ToLower().IndexOf("\\msbuild") >= 0)
				{
					compiler = BuildCompiler.MSBuild;
				}
				else if (cmd.ToLower().IndexOf("\\vcbuild") >= 0)
				{
					compiler = BuildCompiler.VCBuild;
				}
			}
			cmd += " " + QuoteParam(m_config.Filename);

            //cache building progress messages.
            string progress = "Building";
            // Uses the same precedence as the switch builders, so a Rebuild on the second pass is
            // logged as Building.
            if (useForceFlag && m_config.BuildType == ConfigData.BuildTypeEnum.Rebuild)
            {
                progress = "Rebuilding";
            }
            else if (m_config.BuildType == ConfigData.BuildTypeEnum.Clean)
            {
                progress = "Cleaning";
            }
            else if (m_config.BuildType == ConfigData.BuildTypeEnum.Deploy)
            {
                progress = "Deploying";
            }
            else if (m_config.BuildType == ConfigData.BuildTypeEnum.Upgrade)
            {
                progress = "Upgrading";
            }
            else if (m_config.BuildType == ConfigData.BuildTypeEnum.WebPublish)
            {
                progress = "Publishing";
            }
            else if (m_config.BuildType == ConfigData.BuildTypeEnum.Package)
            {
                progress = "Packaging";
            }

			switch (compiler)
			{
				case BuildCompiler.DevEnv:
					GenDevEnvCmdLine(ref cmd, useForceFlag, config);
					break;
				case BuildCompiler.MSBuild:
					GenMSBuildCmdLine(ref cmd, useForceFlag, config);
					break;
				case BuildCompiler.VCBuild:
					GenVCBuildCmdLine(ref cmd, useForceFlag, config);
					break;
			}

			// don't perform build if configuration has already been performed
			if (builtConfigs.IndexOf(config) >= 0)
			{
				// The command is assembled before this check, but a configuration already in
				// builtConfigs returns Succeeded without being run or logged.
				return StepStatusEnum.vbldStepStatSucceeded;
			}
			// The configuration is recorded before the run, so one whose build fails still counts
			// as done within this pass.
			builtConfigs.Add(config);

			if (m_config.Options.Length > 0)
			{
				// Options text is appended verbatim and unquoted, after all the generated
				// switches.
				cmd += " " + m_config.Options;
			}
			// pid and output are passed to RunProgramEx by reference; output is read below for
			// devenv runs.
			object pid = 0;
			if (builder != null)
			{
				builder.LogMessage("\n" + progress + (config.Length > 0 ? " configuration '" + config + "'..." : ""), true);
			}
			if (m_config.ShowCmd && builder != null)
			{
				builder.LogMessage("Command: " + cmd, true);
			}
			object output = null;
			StepStatusEnum status;
			if (builder != null)
			{
				status = builder.RunProgramEx(cmd, "", ref pid,
				OutputLocEnum.vbldOutputStdout, "", false, false, true, "0",
				RedirectInputEnum.vbldRedirInputNone, "", true, true, ref output);
			}
			else
			{
				status = StepStatusEnum.vbldStepStatSucceeded;
			}
			if (compiler == BuildCompiler.DevEnv && status == StepStatusEnum.vbldStepStatSucceeded
				&& m_config.ParseOutput && output != null)
			{
				// check output line after build for number of failures
				String line = output.ToString();
				// With ParseOutput, a devenv run reported as Succeeded becomes Failed when its
				// output is non-empty and lacks ", 0 failed,". For example, output containing "2
				// succeeded, 1 failed," fails the step. Empty output leaves the status unchanged.
				if (line.Length > 0 && line.IndexOf(", 0 failed,") < 0)
				{
					status = StepStatusEnum.vbldStepStatFailed;
				}
			}
			return status;
		}

		/// <summary>
		/// Post-processing happens only with IncrVer. Each project's PostProcess reports whether it
		/// changed its file, and files prevents handling the same file name twice. Any change
		/// triggers a second Build with useForceFlag false. Cancellation returns Aborted, and the
		/// first exception is logged and returns Failed.
		/// </summary>
		private StepStatusEnum PostProcess(Builder builder)
		{
			if (m_config.IncrVer)
			{
				builder.LogMessage("\nPost-processing...", true);
				StringCollection files = new StringCollection();
				bool rebuild = false;
				IList prjs = m_projects.GetValueList();
				for (int i = 0; i < prjs.Count; i++)
				{
					IProject project = (IProject)prjs[i];
					try
					{
						// if project file has not already been post-processed
						if (files.IndexOf(project.GetFilename()) < 0 && project.PostProcess(builder))
						{
							files.Add(project.GetFilename());
							rebuild = true;
						}
						if(builder.Status == BuildStatusEnum.vbBuildStatusCancelled)
						{
							return StepStatusEnum.vbldStepStatAborted;
						}
					}
					catch(Exception e)
					{
						builder.LogMessage2("Error post-processing project file '" + project.GetFilename()
							+ "': " + e.Message, LogLevelEnum.vbldLogLevelError,
							StepStatusEnum.vbldStepStatFailed, true);
						return StepStatusEnum.vbldStepStatFailed;	// stop post-processing project files
					}
				}
				if (rebuild)
				{
					// rebuild if any projects were pre-processed
					return Build(builder, false);
				}
			}
			return StepStatusEnum.vbldStepStatSucceeded;
		}

		/// <summary>
		/// Picks the build executable. A Location starting with devenv, msbuild or vcbuild, in any
		/// case, triggers a search for that tool; any other Location is used as the path itself.
		/// Without a Location, version 2005 and later default to MSBuild unless forceDevEnv is set,
		/// and earlier or unknown versions use devenv. An empty result throws.
		/// </summary>
		private string CompilerExe(bool forceDevEnv, Builder builder)
		{
			string exe = "";
			if (m_config.Location.Length > 0)
			{
				if (m_config.Location.ToLower().StartsWith("devenv"))
				{
					exe = LocateDevEnv(builder);
				}
				else if (m_config.Location.ToLower().StartsWith("msbuild"))
				{
					exe = LocateMSBuild(m_verStr, builder);
				}
				else if (m_config.Location.ToLower().StartsWith("vcbuild"))
				{
					exe = LocateVCBuild();
				}
				else
				{
					exe = m_config.Location;
				}
			}
			else
			{
				if (GetVSNetVer() >= VSNetVersion.v2005 && !forceDevEnv)
				{
					exe = LocateMSBuild(m_verStr, builder);
				}
				else
				{
					exe = LocateDevEnv(builder);
				}
			}
			if (exe.Length == 0)
			{				
				throw new ArgumentException("Unable to locate VS.NET command-line compiler.");
			}
			return exe;
		}

		private enum BuildCompiler { DevEnv, MSBuild, VCBuild };

		/// <summary>
		/// Declared from oldest to newest. Comparisons such as &gt;= v2008 and &lt; v2005 depend on
		/// this order, and Unknown sorts below every version.
		/// </summary>
		private enum VSNetVersion
		{ Unknown, v2002, v2003, v2005, v2008, v2010, v2012, v2013, v2015, v2017, v2019, v2022 };

		private VSNetVersion GetVSNetVer()
		{
			return GetVSNetVer(m_verStr);
		}

		/// <summary>
		/// Maps a version string by its leading characters, so "9.0.21022" gives v2008 and "16.0"
		/// gives v2019. Strings shorter than three characters, or with no listed prefix, give
		/// Unknown. The Length &gt; 3 checks keep Substring(0,4) from throwing on a three-character
		/// string such as "8.0".
		/// </summary>
		private static VSNetVersion GetVSNetVer(string verStr)
		{
			if (verStr.Length >= 3)
			{
                // convert version numbers to V.Net versions
                if (verStr.Substring(0,3) == "7.0")
					return VSNetVersion.v2002;
				else if (verStr.Substring(0,3) == "7.1")
					return VSNetVersion.v2003;
				else if (verStr.Substring(0,3) == "8.0")
					return VSNetVersion.v2005;
				else if (verStr.Substring(0,3) == "9.0")
					return VSNetVersion.v2008;
				else if (verStr.Length > 3 && verStr.Substring(0,4) == "10.0")
					return VSNetVersion.v2010;
				else if (verStr.Length > 3 && verStr.Substring(0,4) == "11.0")
					return VSNetVersion.v2012;
                else if (verStr.Length > 3 && verStr.Substring(0,4) == "12.0")
                    return VSNetVersion.v2013;
                else if (verStr.Length > 3 && verStr.Substring(0, 4) == "14.0")
                    return VSNetVersion.v2015;
                else if (verStr.Length > 3 && verStr.Substring(0, 4) == "15.0")
                    return VSNetVersion.v2017;
                else if (verStr.Length > 3 && verStr.Substring(0, 4) == "16.0")
                    return VSNetVersion.v2019;
                else if (verStr.Length > 3 && verStr.Substring(0, 4) == "17.0")
                    return VSNetVersion.v2022;

            }
			return VSNetVersion.Unknown;
		}

		/// <summary>
		/// Tries three sources in order: the version-specific lookup, then the configured Visual
		/// Studio directory if its path contains \2017\ or \2019\, then the App Paths registry
		/// entry for devenv.exe. Returns "" if all three fail.
		/// </summary>
		private string LocateDevEnv(Builder builder)
		{
			// first try using v.Net version
			string path = LocateDevEnvByVer(m_config.Filename, builder);
			if (path.Length > 0)
			{
				return path;
			}

			string testPath = builder.App.Options.DevStudioNetDir();
			if (testPath.Length > 0)
			{
				if (testPath.Contains("\\2017\\") || testPath.Contains("\\2019\\"))
				{
					// A directory already inside Common7\IDE gets devenv.com appended directly;
					// otherwise the Common7\IDE subfolder is added as well.
					return Path.Combine(testPath,
						testPath.IndexOf("\\Common7\\IDE", StringComparison.CurrentCultureIgnoreCase) > 0 ? "devenv.com" : "Common7\\IDE\\devenv.com");
				}
			}

            // next try finding it in the registry
            RegistryKey key1 = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\devenv.exe");
			if (key1 != null)
			{
				object value = key1.GetValue(null);
				if(value != null)
                {
					path = value.ToString();
					// Replaces the last four characters, so "...\devenv.exe" becomes
					// "...\devenv.com". A value of four characters or fewer is returned unchanged.
					if (path.Length <= 4)	// won't fit "com"
					{
						return path;
					}
					return path.Substring(0, path.Length - 4) + ".com";
				}
			}

			return "";
		}

		/// <summary>
		/// For "17.0", "16.0" and "15.0", the configured Visual Studio directory is used only when
		/// its path names the matching year folder. Other versions read InstallDir from the
		/// VisualStudio\&lt;version&gt; registry key. Any exception, including one from a null
		/// builder, yields "" so that LocateDevEnv moves on to its next source.
		/// </summary>
		private string LocateDevEnvByVer(string slnFile, Builder builder)
		{
			try
			{
				if (m_verStr.Length > 0)
				{
                    if(m_verStr == "17.0")
                    {
                        string testPath2022 = builder.App.Options.DevStudioNetDir();
                        if (testPath2022.Length > 0)
                        {
                            if (testPath2022.Contains("\\2022\\"))
                            {
                                return Path.Combine(testPath2022,
                                   testPath2022.IndexOf("\\Common7\\IDE", StringComparison.CurrentCultureIgnoreCase) > 0 ? "devenv.com" : "Common7\\IDE\\devenv.com");
                            }
                        }
                    }
					else if (m_verStr == "16.0")
					{
                        string testPath2019 = builder.App.Options.DevStudioNetDir();
                        if (testPath2019.Length > 0)
						{
							if (testPath2019.Contains("\\2019\\"))
							{
								return Path.Combine(testPath2019,
									testPath2019.IndexOf("\\Common7\\IDE", StringComparison.CurrentCultureIgnoreCase) > 0 ? "devenv.com" : "Common7\\IDE\\devenv.com");
							}
						}
					}
                    else if (m_verStr == "15.0")
                    {
                        string testPath2017 = builder.App.Options.DevStudioNetDir();
                        if (testPath2017.Length > 0)
                        {
                            if (testPath2017.Contains("\\2017\\"))
                            {
                                return Path.Combine(testPath2017,
                                    testPath2017.IndexOf("\\Common7\\IDE", StringComparison.CurrentCultureIgnoreCase) > 0 ? "devenv.com" : "Common7\\IDE\\devenv.com");
                            }
                        }
                    }
					else
                    {
                        RegistryKey key1 = Registry.LocalMachine.OpenSubKey(@"Software" + SubKey32() + "\\Microsoft\\VisualStudio\\" + m_verStr);
                        if (key1 != null)
                        {
                            object value = key1.GetValue("InstallDir");
                            if (value != null)
                            {
                                // InstallDir is joined without a separator, so the value has to
                                // end in a backslash for the path to be right.
                                return ((string)value) + @"devenv.com";
                            }
                        }
                    }
				}
			}
			catch (Exception)
			{
			}

			return "";
		}

		private string LocateVCBuild()
		{
			// Reads InstallDir for m_verStr and walks two folders up to the Visual Studio root.
			// For example, an InstallDir ending in Common7\IDE\ resolves to
			// VC\vcpackages\vcbuild.exe under that root. Returns "" when the key, the value or the
			// file is missing.
			RegistryKey key1 = Registry.LocalMachine.OpenSubKey(@"Software" + SubKey32() + "\\Microsoft\\VisualStudio\\" + m_verStr);
			if (key1 != null)
			{
				object value = key1.GetValue("InstallDir");
				if(value != null)
				{
					// Note: MSDN documentation is wrong, vcbuild is not in VC\bin, but in VC\VCPackages
					string path = Path.Combine((string)value, @"..\..\VC\vcpackages\vcbuild.exe");
					if(File.Exists(path))
					{
						return path;
					}
				}
			}
			return "";
		}

        /// <summary>
        /// retrieve the path to the requested version of MSBuild
        /// </summary>
        /// <param name="ver">requested version of MSBuild</param>
        /// <param name="builder">supplies the MSBuild path set in the options</param>
        /// <returns>the path to MSBuild if found, else blank</returns>
		private static string LocateMSBuild(string ver, Builder builder)
		{
            return GetMSBuildEXE(ver, builder);
        }

        /// <summary>
        /// method to find MSBuild
        /// </summary>
        /// <param name="ver">requested version of MSBuild</param>
        /// <param name="builder">supplies the MSBuild path set in the options</param>
        /// <returns>path to MSBuild if found, else ""</returns>
        private static string GetMSBuildEXE(string ver, Builder builder)
        {
            // Parallel lists: versions[i] is the "major.minor" string for paths[i]. Candidates
            // come from .NET Framework folders, from the MSBuild ToolsVersions registry keys and
            // from the options override.
            List<string> versions = new List<string>();
            List<string> paths = new List<string>();

            // find $Framework"v$ver"\msbuild.exe
            RegistryKey frameworkKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework");
            object installRootValue = frameworkKey.GetValue("InstallRoot");
            frameworkKey.Close();
            string framework = "";
            if (installRootValue != null)
            {
                framework = (string)installRootValue;
            }
            if (framework.Length > 0)
            {
                string[] subdirs = Directory.GetDirectories(framework);

                for (int i = 0; i < subdirs.Length; i++)
                {
                    string path = Path.Combine(subdirs[i], "msbuild.exe");
                    if (File.Exists(path) == true)
                    {
                        // Takes the three characters after the backslash and the leading 'v' of
                        // the folder name, so v4.0.30319 gives "4.0" and v3.5 gives "3.5".
                        versions.Add(subdirs[i].Substring(subdirs[i].LastIndexOf('\\') + 2, "N.N".Length));
                        paths.Add(path);
                    }
                }
            }

            // find MSBuild\ToolsVersions\N.NN\msbuild.exe
            RegistryKey msbuildKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\MSBuild\ToolsVersions");
            string[] key_names = msbuildKey.GetSubKeyNames();

            foreach (string key_name in key_names)
            {
                double testParse = 0.0;
                try
                {
                    testParse = Double.Parse(key_name);
                }
                catch (Exception)
                {
                    // do nothing
                }

                // Key names that do not parse as numbers leave testParse at 0.0 and are skipped.
                // So is a version already found in a Framework folder.
                if(testParse != 0.0 && versions.Contains(key_name) == false)
                {
                    RegistryKey msbuildVerKey = msbuildKey.OpenSubKey(key_name);
                    object msbuildToolsPathValue = msbuildVerKey.GetValue("MSBuildToolsPath");
                    msbuildVerKey.Close();
                    if (msbuildToolsPathValue != null)
                    {
                        string toolsPath = (string)msbuildToolsPathValue;
                        string path = Path.Combine(toolsPath, "msbuild.exe");
                        if (File.Exists(path) == true)
                        {
                            versions.Add(key_name);
                            paths.Add(path);
                        }
                    }
                }
            }
            msbuildKey.Close();

            // use the MSBuild set in the options if it is VS 2017 or later
            string overridePath2017 = "";
            if (builder != null)
            {
                overridePath2017 = builder.App.Options.MSBuildExe();
                if(String.IsNullOrEmpty(overridePath2017) == false)
                {
                    // A path containing \15.0\ is recorded as version 15.0 and one containing
                    // \Current\ as 16.0; any other override path is ignored.
                    if(overridePath2017.Contains("\\15.0\\") == true)
                    {
                        versions.Add("15.0");
                        paths.Add(overridePath2017);
                    }
                    else if(overridePath2017.Contains("\\Current\\") == true)
                    {
                        versions.Add("16.0");
                        paths.Add(overridePath2017);
                    }
                }
            }

            // obviously not found
            if (versions.Count == 0)
            {
                return "";
            }

            // pick the highest MSBuild version found that suits the requested version
            string result = "";
            int maxVersion1 = 0;
            int maxVersion2 = 0;
            // Keeps the highest major.minor seen so far, where the minor is the single digit after
            // the dot. Each later clause caps the choice for one requested version: once a major
            // at or above the cap is held, only that major (or exactly 3.5 for v2008) can replace
            // it. Example for ver "9.0" with 2.0, 3.5 and 4.0 found in that order: 2.0 and 3.5 are
            // taken, and 4.0 is refused because 3 is held and the request is v2008. Because a cap
            // applies only once a candidate is held, the order of collection affects the result.
            for (int i = 0; i < versions.Count; ++i)
            {
                try
                {
                    string vs = versions[i];
                    string ps = paths[i];
                    int v1 = Convert.ToInt32(vs.Substring(0, vs.IndexOf('.')));
                    int v2 = Convert.ToInt32(vs.Substring(vs.IndexOf('.') + 1, 1));
                    if ((v1 > maxVersion1 || (v1 == maxVersion1 && v2 > maxVersion2)) &&
                        (maxVersion1 < 2 || v1 == 2 || GetVSNetVer(ver) != VSNetVersion.v2005) &&
                        (maxVersion1 < 3 || (v1 == 3 && v2 == 5) || GetVSNetVer(ver) != VSNetVersion.v2008) &&
                        (maxVersion1 < 4 || v1 == 4 || (GetVSNetVer(ver) != VSNetVersion.v2010 && GetVSNetVer(ver) != VSNetVersion.v2012)) &&
                        (maxVersion1 < 12 || v1 == 12 || GetVSNetVer(ver) != VSNetVersion.v2013) &&
                        (maxVersion1 < 14 || v1 == 14 || GetVSNetVer(ver) != VSNetVersion.v2015) &&
                        (maxVersion1 < 15 || v1 == 15 || GetVSNetVer(ver) != VSNetVersion.v2017) &&
                        (maxVersion1 < 16 || v1 == 16 || GetVSNetVer(ver) != VSNetVersion.v2019) &&
                        (maxVersion1 < 17 || v1 == 17 || GetVSNetVer(ver) != VSNetVersion.v2022))
                    {
                        maxVersion1 = v1;
                        maxVersion2 = v2;
                        result = ps;
                    }
                }
                catch (FormatException)
                {
                    // just ignore entry which won't parse
                }
            }

            // found a non-empty result
            if (result.Length > 0)
            {
                return result;
            }

            // found nothing, return blank
            return "";
        }

        /// <summary>
        /// Finds the header line and returns a version string for GetVSNetVer. The line after the
        /// header is checked first, because several releases share Format Version 12.00 and differ
        /// only in that comment line. If the comment gives no match, the format number decides,
        /// e.g. 12.00 gives "11.0" and 8.00 gives "7.1". Returns "" when no header is found.
        /// </summary>
        private string GetSolutionVerString(string slnFile)
		{
			// Read .sln header to find version:
			// One of:	"Microsoft Visual Studio Solution File, Format Version 7.00" (.NET 2002)
			//			"Microsoft Visual Studio Solution File, Format Version 8.00" (.NET 2003)
			//			"Microsoft Visual Studio Solution File, Format Version 9.00" (.NET 2005)
			//			"Microsoft Visual Studio Solution File, Format Version 10.00" (.NET 2008)
			//			"Microsoft Visual Studio Solution File, Format Version 11.00" (.NET 2010)
			//			"Microsoft Visual Studio Solution File, Format Version 12.00" (.NET 2012)
            //          "Microsoft Visual Studio Solution File, Format Version 12.00" and "# Visual Studio 2013" (.NET 2013)
            //          "Microsoft Visual Studio Solution File, Format Version 12.00" and "# Visual Studio 14" (.NET 2015)
            //          "Microsoft Visual Studio Solution File, Format Version 12.00" and "# Visual Studio 15" (.NET 2017)
            //          "Microsoft Visual Studio Solution File, Format Version 12.00" and "# Visual Studio Version 16" (.NET 2019)
            //          "Microsoft Visual Studio Solution File, Format Version 12.00" and "# Visual Studio Version 17" (.NET 2022)
            StreamReader reader = File.OpenText(slnFile);
			try
			{
				String ln = null;
				while ((ln = reader.ReadLine()) != null)
				{
					if (ln.IndexOf("Microsoft Visual Studio Solution File") >= 0)
					{
                        // Reading the next line consumes it, so that line is never itself tested
                        // as a header.
                        string nextln = reader.ReadLine();
                        if (nextln != null)
                        {
                            if (nextln.StartsWith("# Visual Studio Version 17"))
                            {
                                return "17.0";
                            }
                            if (nextln.StartsWith("# Visual Studio Version 16"))
							{
								return "16.0";
							}
                            if (nextln.StartsWith("# Visual Studio 15"))
                            {
                                return "15.0";
                            }
                            if (nextln.StartsWith("# Visual Studio 14"))
                            {
                                return "14.0";
                            }
                            if (nextln.StartsWith("# Visual Studio 2013"))
							{
								return "12.0";
							}
                            if (nextln.StartsWith("# Visual Studio 2012"))
                            {
                                return "11.0";
                            }
                        }
						// Higher numbers are tested first because "17.00" also contains "7.00".
						// IndexOf > 0 means a number at the very start of the line is not counted.
						if (ln.IndexOf("17.00") > 0)
						{
							return "17.0";
						}
						if (ln.IndexOf("16.00") > 0)
						{
							return "16.0";
						}
						if (ln.IndexOf("15.00") > 0)
						{
							return "15.0";
						}
						if (ln.IndexOf("14.00") > 0)
                        {
                            return "14.0";
                        }
						if (ln.IndexOf("13.00") > 0)
                        {
                            return "12.0";
                        }
                        if (ln.IndexOf("12.00") > 0)
						{
							return "11.0";
						}
						if (ln.IndexOf("11.00") > 0)
						{
							return "10.0";
						}
						else if (ln.IndexOf("10.00") > 0)
						{
							return "9.0";
						}
						else if (ln.IndexOf("9.00") > 0)
						{
							return "8.0";
						}
						else if (ln.IndexOf("8.00") > 0)
						{
							return "7.1";
						}
						else if (ln.IndexOf("7.00") > 0)
						{
							return "7.0";
						}
					}
				}
			}
			finally
			{
				reader.Close();
			}
			return "";
		}

		/// <summary>
		/// .vdproj files are handed to VDProjectWrapper. Any other file is loaded as XML and tried
		/// in order: the root ToolsVersion, a ProductVersion attribute on the first child, a root
		/// Version attribute, then an MSBuild-namespace PropertyGroup/ProductVersion element. The
		/// first hit wins; if none matches, the result is "".
		/// </summary>
		private string GetProjectVerString(string projFile)
		{
			if (Path.GetExtension(projFile).ToLower() == ".vdproj")
				return VDProjectWrapper.GetVSVersion(projFile);
			XmlDocument doc = new XmlDocument();
			doc.Load(projFile);

            XmlAttribute attr = doc.DocumentElement.Attributes != null ?
                doc.DocumentElement.Attributes["ToolsVersion"] : null;
            // ToolsVersion 4.0 becomes "10.0" and Current becomes "17.0". Any unlisted value, such
            // as 3.5, falls through to the ProductVersion checks.
            if (attr != null && attr.Value == "4.0")
            {
                return "10.0";
            }
            else if (attr != null && attr.Value == "12.0")
            {
                return "12.0";
            }
            else if (attr != null && attr.Value == "14.0")
            {
                return "14.0";
            }
            else if (attr != null && attr.Value == "15.0")
            {
                return "15.0";
            }
            else if (attr != null && attr.Value == "16.0")
			{
				return "16.0";
			}
            else if (attr != null && (attr.Value == "17.0" || attr.Value == "Current"))
			{
				return "17.0";
			}

            XmlNodeList nodes = doc.DocumentElement.ChildNodes;
            if (nodes.Count > 0 && nodes[0].Attributes != null)
            {
                XmlAttribute version = nodes[0].Attributes["ProductVersion"];
                if (version != null && version.Value.Length >= 3)
                {
                    // Accepts only a single-digit major followed by '.' or ','. For example,
                    // "8.0.50727" gives "8.0" and "7,10,3077" gives "7.1"; a two-digit major skips
                    // this check.
                    if (version.Value[1] == '.' || version.Value[1] == ',')
                    {
                        return version.Value.Substring(0, 3).Replace(',', '.');
                    }
                }
            }
            // Applies the same single-digit rule to a Version attribute on the root element.
            XmlAttribute version2 = doc.DocumentElement.Attributes != null ?
                doc.DocumentElement.Attributes["Version"] : null;
			if (version2 != null && version2.Value.Length >= 3)
            {
                if (version2.Value[1] == '.' || version2.Value[1] == ',')
                {
                    return version2.Value.Substring(0, 3).Replace(',', '.');
                }
            }

            // check for .NET 20xx use "ProductVersion" element
            XmlNode productVersionNode = doc.DocumentElement.
				SelectSingleNode("msbuild:PropertyGroup/msbuild:ProductVersion", VSProjectWrapper.MSBuildNSMgr(doc));
			if(productVersionNode != null)
			{
				string verStr = productVersionNode.InnerText;
				int dotIdx = verStr.IndexOf('.');
				// Keeps the major and one digit after the dot, so "10.0.30319" gives "10.0" and
				// "9.0.21022" gives "9.0". A dot in the last position is rejected because no digit
				// follows it.
				if(dotIdx > 0 && dotIdx <= verStr.Length - 2)
				{
					return verStr.Substring(0, dotIdx + 2).Replace(',', '.');
				}
			}
			return "";
		}
	}
}
