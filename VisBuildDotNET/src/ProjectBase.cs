/*
 * Base for project handlers that find a project's targets, resource (.rc) and AssemblyInfo files
 * and apply a step's settings to them. Subclasses register targets with AddConfig and version
 * sources with ProcessFile; PreProcess then sets base address, target directory, writeable
 * attributes, properties and versions for targets whose config names match, and PostProcess
 * increments versions after a build only if a matching target's write time moved. Version getters
 * prefer values a subclass set directly, then read them from the collected files. ReplaceEnvVars
 * expands build macros in paths using project details, environment variables and user macro files.
 */
using System;
using System.Collections.Specialized;
using System.Collections;
using System.IO;
using System.Xml;
using VisBuildSvr.Interop;

namespace VisBuildDotNET
{
	// ProjectBase --------------------------------------------------------------
	internal abstract class ProjectBase : IProject, IProjBase
	{
		#region Public interface
		public ProjectBase(string filename, ConfigData config, string projConfig)
		{
			m_filename = filename;
			m_config = config;
			AddMatchingConfig(projConfig);		// note that CSProject uses this strange name for setting the config name (e.g. foo.exe instead of Release)

			m_logger = new Logger(filename);

			InitLocal(filename);
		}
		
		/// <summary>
		/// Filename-only constructor: m_config stays null and the matching list empty, so
		/// ConfigMatches returns false and no config matches.
		/// </summary>
		public ProjectBase(string filename)
		{
			m_filename = filename;

			InitLocal(filename);
		}

		private void InitLocal(string filename)
		{
			// m_localFile is set only for URI names; LocalFilename falls back to m_filename
			// otherwise.
			if (PathEx.IsURI(filename))
				m_localFile = VirDir.ConvertURI(filename);
		}
		#endregion // Public interface

		#region Internal interface
		// Projects don't always need to do version and property stuff because
		// we get to fix that when the target is fixed...
		protected virtual bool ParsesTarget()
		{
			return true;
		}
		#endregion // Internal interface

		#region Private interface
		public virtual string GetFilename()
		{
			return m_filename;
		}

		// The optional config (in addition to the config passed to the ctor) to which to apply stuff
		public virtual void AddMatchingConfig(string name)
		{
			m_matchingConfigs.Add(name);
		}
		
		public virtual StringCollection GetMatchingConfigs()
		{
			StringCollection list = new StringCollection();

			// Keys come from AddConfig; the result is empty when no key matches or m_config is
			// null.
			foreach (string config in m_configs.Keys)
			{
				if (ConfigMatches(config))
					list.Add(config);
			}

			return list;
		}
		
		protected bool ConfigMatches(string name)
		{
			if (m_config != null)		
			{
				foreach (string match in m_matchingConfigs)
				{
					if (m_config.ConfigMatches(name, match))
						return true;
				}
			}
			
			return false;
		}
		
		public virtual ICollection GetConfigNames()
		{
			return m_configs.Keys;
		}

		// This is where the real work gets done (unless this is an assembly)
		public virtual void PreProcess(Builder builder)
		{
			try
			{
				if (m_config.SetBaseAddr)
					SetBaseAddr(builder);
				if (m_config.TargetDir.Length > 0)
					SetTargetDir(builder);
				if (m_config.SetAttr)
					MakeTargetsWriteable(builder);
					
				if (m_config.HasProperties)
					SetProperties(builder);
					
				// A direct set always runs here; an increment runs now only when the subclass does
				// not parse its target or no build follows, otherwise PostProcess does it after
				// the build.
				if (m_config.SetVer || (m_config.IncrVer && (!ParsesTarget() || (m_config.NoBuild))))
					SetVersions(builder);
			}
			finally
			{
				// ProjShown signals that something was logged for this project, so a blank
				// separator line ends its block even when a step throws.
				if (m_logger.ProjShown)
					builder.LogMessage("", true);
			}
		}

		/// <summary>
		/// True if any matching target was written after it was registered.
		/// </summary>
		private bool WasTargetModified()
		{
			IDictionaryEnumerator iter = m_configs.GetEnumerator();
			while (iter.MoveNext())
			{
				if (ConfigMatches((string)iter.Key))
				{
					Target target = (Target) iter.Value;
					if (target.WasModified())
						return true;
				}
			}

			return false;
		}

		protected abstract void SetBaseAddr(Builder builder);

		protected abstract bool SetTargetDir(Builder builder);

		private void MakeTargetsWriteable(Builder builder)
		{
			bool first = true;
			IDictionaryEnumerator iter = m_configs.GetEnumerator();
			while (iter.MoveNext())
			{
				if (ConfigMatches((string)iter.Key))
				{
					Target target = (Target) iter.Value;
					if (File.Exists(target.Filename))
					{
						// The log line is written once, for the first matching target that exists;
						// later targets are made writeable silently.
						if (first)
						{
							if (PathEx.IsURI(target.Filename))
								m_logger.LogIf(builder, "not making target writeable (cannot modify URI files)...");
							else if ((File.GetAttributes(target.Filename) & FileAttributes.ReadOnly) != 0)
								m_logger.LogIf(builder, "making target writeable...");
		
							first = false;
						}
						
						if (!PathEx.IsURI(target.Filename))
							FileEx.MakeWriteable(target.Filename);
					}
				}
			}
		}

		// Post-build stuff
		public virtual bool PostProcess(Builder builder)
		{
			// Reset so the closing blank line reflects only what this call logged.
			m_logger.ProjShown = false;

			bool writeableAssembly = false;
			try
			{
				// Increment only when some matching target's write time is later than when it was
				// added, meaning the build changed it.
				if (m_config.IncrVer && WasTargetModified())
				{
					if (SetVersions(builder))
						writeableAssembly = true;
				}
				else
					m_logger.LogIf(builder, "(no changes)");
			}
			finally
			{
				if (m_logger.ProjShown)
					builder.LogMessage("", true);
			}

			return writeableAssembly;
		}
		#endregion // Private interface

		#region Protected helpers
		protected string Filename
		{
			get {return m_filename;}
		}
		
		protected string LocalFilename
		{
			get
			{
				if (m_localFile == null)
					return m_filename;
				else
					return m_localFile;
			}
		}
		
		protected void AddAssemblyInfoFile(string filename)
		{
			m_assemFiles.Add(filename);
		}
		
		protected void AddResourceFile(string filename)
		{
			m_rcFiles.Add(filename);
		}

		public ArrayList ResourceFiles
		{
			get {return m_rcFiles;}
		}

		protected ArrayList AssemblyInfoFiles
		{
			get {return m_assemFiles;}
		}

		protected void SetFileVersion(string ver)
		{
			m_fileVer = ver;
		}
		
		protected void SetProductVersion(string ver)
		{
			m_productVer = ver;
		}
		
		protected void SetAssemblyVersion(string ver)
		{
			m_assemVer = ver;
		}

		protected Hashtable ProcessUserMacros(string propFiles)
		{
			Hashtable userMacros = new Hashtable();
			if (propFiles.Length > 0)
			{
				string[] files = propFiles.Split(new char[]{';'});	// note that this is generated in ProjectNode so the separator char is fixed
				foreach (string file in files)
				{
					// Each name is resolved against the project file's directory; missing files
					// are skipped and a later file overwrites a macro of the same name.
					string path = Path.Combine(Path.GetDirectoryName(Filename), file);
					if (File.Exists(path))
					{
						XmlDocument doc = new XmlDocument();
						// With no resolver, external references in the property file are not
						// fetched while loading.
						doc.XmlResolver = null;
						doc.Load(path);
						
						// Only UserMacro elements directly under the root are read; each must
						// carry Name and Value attributes.
						XmlNodeList list = doc.DocumentElement.SelectNodes("UserMacro");
						foreach (XmlNode macro in list)
						{
							userMacros[macro.Attributes["Name"].Value] = macro.Attributes["Value"].Value;
						}
					}
				}
			}
			
			return userMacros;
		}
		
		protected void ProcessFile(string filename)
		{
			if (filename != null && filename.Length > 0)
			{
				string path = Path.Combine(Path.GetDirectoryName(LocalFilename), filename);
				if (File.Exists(path))
				{
					string ext = Path.GetExtension(filename).ToLower();
					// StartsWith lets extensions such as .rc2 count as resources; an AssemblyInfo
					// file is recognised by name whatever its extension.
					if (ext.StartsWith(".rc"))
						AddResourceFile(path);
					else if (Path.GetFileNameWithoutExtension(filename).ToLower() == "assemblyinfo")
						AddAssemblyInfoFile(path);
				}
			}
		}
		
		protected void AddConfig(string name, string targetFile)
		{
			// The first target added under a name is kept; its write time is captured now, which
			// later decides WasModified.
			if (!m_configs.ContainsKey(name))
				m_configs.Add(name, new Target(targetFile));
		}

		protected void ResetConfigs()
		{
			m_configs.Clear();
		}
		
		protected virtual bool SetVersions(Builder builder)
		{
			bool modifiedAssem = false;

			foreach (string filename in AssemblyInfoFiles)
			{			
				if (new AttributeWrapper(filename, m_config, m_logger).SetVersions(builder))
					modifiedAssem = true;
			}
			
			foreach (string filename in ResourceFiles)
			{
				if (new RCWrapper(filename, m_config, m_logger).SetVersions(builder))
					modifiedAssem = true;
			}
			
			return modifiedAssem;
		}
		
		/// <summary>
		/// Properties go to every collected file; unlike SetVersions the per-file results are not
		/// gathered.
		/// </summary>
		protected virtual void SetProperties(Builder builder)
		{
			foreach (string filename in AssemblyInfoFiles)
			{			
				new AttributeWrapper(filename, m_config, m_logger).SetProperties(builder);
			}
			
			foreach (string filename in ResourceFiles)
			{
				new RCWrapper(filename, m_config, m_logger).SetProperties(builder);
			}
		}
		
		// IProjBase
		public virtual string GetFileVersion()
		{
			// Order: a version a subclass set, then the first non-empty FILEVERSION among resource
			// files, then AssemblyInfo files, else empty.
			if (!String.IsNullOrEmpty(m_fileVer))
				return m_fileVer;

			foreach (string filename in ResourceFiles)
			{
				string file = new RCWrapper(filename, m_config, m_logger).GetFileVersion();
				if (file.Length > 0)
					return file;
			}

			foreach (string filename in AssemblyInfoFiles)
			{			
				string attr = new AttributeWrapper(filename, m_config, m_logger).GetFileVersion();
				if (attr.Length > 0)
					return attr;
			}

			return "";
		}

		public virtual string GetProductVersion()
		{
			if (!String.IsNullOrEmpty(m_productVer))
				return m_productVer;

			foreach (string filename in ResourceFiles)
			{
				string prod = new RCWrapper(filename, m_config, m_logger).GetProductVersion();
				if (prod.Length > 0)
					return prod;
			}

			foreach (string filename in AssemblyInfoFiles)
			{			
				string attr = new AttributeWrapper(filename, m_config, m_logger).GetProductVersion();
				if (attr.Length > 0)
					return attr;
			}

			return "";
		}

		/// <summary>
		/// Only AssemblyInfo files are searched, as resource files carry no assembly version.
		/// </summary>
		public virtual string GetAssemblyVersion()
		{
			if (!String.IsNullOrEmpty(m_assemVer))
				return m_assemVer;

			foreach (string filename in AssemblyInfoFiles)
			{			
				string assem = new AttributeWrapper(filename, m_config, m_logger).GetAssemblyVersion();
				if (assem.Length > 0)
					return assem;
			}

			return "";
		}

		protected uint RandomAddress()
		{
			// Next returns 0x1000 to 0x6FFF, so shifting by 16 gives addresses from 0x10000000 to
			// 0x6FFF0000 on 64 KB boundaries.
			return Convert.ToUInt32(m_random.Next(0x1000, 0x7000)) << 16;
		}

		protected void SaveXmlDocument(XmlDocument doc, string filename, bool restoreReadOnly)
		{
			bool wasReadOnly = FileEx.MakeWriteable(filename);
			doc.Save(filename);
			// Read-only is put back only if the file had it and the caller asks for it.
			if (wasReadOnly && restoreReadOnly)
				FileEx.MakeReadOnly(filename);
		}

		private void ReplaceStr(ref string str, string name, string val, bool trailingBackSlash)
		{
			// The search is case-insensitive, but the replacement swaps every occurrence of the
			// text as cased at the first match: "$(OutDir)x" with val "C:\out" and
			// trailingBackSlash becomes "C:\out\x".
			int pos = str.ToLower().IndexOf(name);
			if (pos >= 0)
			{
				if (trailingBackSlash && !val.EndsWith("\\"))
					val += "\\";
				str = str.Replace(str.Substring(pos, name.Length), val);
			}
		}

		protected string ReplaceEnvVars(string str, string outputDir, string projName, string configAndPlatform, Hashtable userMacros, string projExt, string targetName, string targetExt, string platformToolset)
		{
			// These two run first because they expand into $(outdir), $(targetname) and
			// $(targetExt), which the following calls then resolve.
			ReplaceStr(ref str, "%(outputfile)", "$(outdir)$(targetname)$(targetExt)", false);
			ReplaceStr(ref str, "%(targetpath)", "$(outdir)$(targetname)$(targetExt)", false);
			ReplaceStr(ref str, "$(outdir)", outputDir, false);
			ReplaceStr(ref str, "$(outputpath)", outputDir, true);
			ReplaceStr(ref str, "$(targetdir)", outputDir, true);
			ReplaceStr(ref str, "$(projectname)", projName, false);
			ReplaceStr(ref str, "$(targetname)", targetName.Length > 0 ? targetName : projName, false);
			// $(targetext) is left for the loop below when the project has no extension.
			if (projExt.Length > 0)
				ReplaceStr(ref str, "$(targetext)", targetExt.Length > 0 ? targetExt : projExt, false);

			string config = ConfigData.ConfigWithoutPlatform(configAndPlatform);
			string platform = ConfigData.PlatformWithoutConfig(configAndPlatform);
			ReplaceStr(ref str, "$(configuration)", config, false);
			ReplaceStr(ref str, "$(configurationname)", config, false);
			ReplaceStr(ref str, "$(platformname)", platform, false);
			ReplaceStr(ref str, "$(platform)", platform, false);

			// The solution directory comes from the step's file when a config exists, else from
			// this project's own file.
			string solutionDir = Path.GetDirectoryName(m_config != null ? m_config.Filename : m_filename);
			ReplaceStr(ref str, "$(solutiondir)", solutionDir, true);
			string projectDir = Path.GetDirectoryName(Filename);
			ReplaceStr(ref str, "$(projectdir)", projectDir, true);

			// Expand any remaining macros from the environment or the user macros
			int start = 0;
			while ((start = str.IndexOf("$(", start)) >= 0)
			{
				// An unclosed "$(" or an unknown name is left in place and scanning moves past it.
				int end = str.IndexOf(')', start + 1);
				if (end > 0)
				{
					string name = str.Substring(start + 2, end - start - 2);
					string val = Environment.GetEnvironmentVariable(name);
					if (val == null && userMacros != null)
						val = (string)userMacros[name];

					if (val != null)
					{
						// After a replacement the scan starts again at the same position, so a
						// value that holds another macro is expanded too; one that holds its own
						// macro is passed over, as expanding it again would never end.
						str = str.Substring(0, start) + val.Trim('"') + str.Substring(end + 1);
						if (val.IndexOf("$(" + name + ")", StringComparison.OrdinalIgnoreCase) >= 0)
							start += val.Trim('"').Length;
						continue;
					}
				}
				start += 2;
			}

			// Handled after the loop, so an environment variable or user macro named
			// PlatformToolset takes precedence over the platformToolset argument.
			if (!String.IsNullOrEmpty(platformToolset))
			{
				ReplaceStr(ref str, "$(platformtoolset)", platformToolset, false);
				ReplaceStr(ref str, "$(defaultplatformtoolset)", platformToolset, false);
			}

			return str;
		}
		#endregion // Protected helpers

		#region Private includes
		/// <summary>
		/// Remembers a target's write time when it was registered so a later build can be detected.
		/// </summary>
		private class Target
		{
			public Target(string targetFile)
			{
				m_targetFile = targetFile;
				
				if (File.Exists(targetFile))
					m_origDate = File.GetLastWriteTime(targetFile);
			}
			
			public string Filename
			{
				get {return m_targetFile;}
			}
			
			public bool WasModified()
			{
				return File.Exists(m_targetFile) && File.GetLastWriteTime(m_targetFile) > m_origDate;
			}
			
			private string m_targetFile;
			/// <summary>
			/// A target missing at registration keeps this early date, so once it is created
			/// WasModified reports it as changed.
			/// </summary>
			private DateTime m_origDate = new DateTime(1950, 1, 1);
		}
		#endregion // Private includes

		#region Protected data
		protected ConfigData m_config;		// INI file config to use
		protected Logger m_logger;
		#endregion // Protected data

		#region Private data
		private StringCollection m_matchingConfigs = new StringCollection();
		private string m_filename;
		private string m_localFile;
		private Hashtable m_configs = new Hashtable();			// targets, all are assumed to be compatible so most stuff applies to all of them
		private ArrayList m_assemFiles = new ArrayList();
		private ArrayList m_rcFiles = new ArrayList();
		private string m_fileVer;
		private string m_productVer;
		private string m_assemVer;
		/// <summary>
		/// One shared generator for all projects, so repeated RandomAddress calls draw from a
		/// single sequence.
		/// </summary>
		private static readonly Random m_random = new Random();
		#endregion // Private data
	}
}
