using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

namespace VisBuildDotNET
{
	/// <summary>
	/// Summary description for ConfigData.
	/// </summary>
	internal class ConfigData
	{
		// Number of assembly properties (PropertyOn0..7, Property0..7).
		public const int MAXPROPS = 8;

		#region Construction
		// Constructor.
		public ConfigData(string filename, string config, bool noBuild, int buildType, bool attr,
			bool setBaseAddr, string baseAddr, string options, string location, bool incrVer, string version,
			bool setVer, bool PVer, bool FVer, string[] prop, bool showCmd, bool AVer, bool incrBuildNum,
			bool postProcess, bool readOnly, bool parseOutput, string targDir, int logLevel, bool projFlag,
			string maxCPU)
		{
			m_filename = filename;
			m_config = config;
			m_noBuild = noBuild;
			m_buildType = (BuildTypeEnum)buildType;
			m_attr = attr;
			m_setAddr = setBaseAddr;
			m_baseAddr = baseAddr;
			m_options = options;
			m_location = location;
			m_setVer = setVer;
			m_version = version;
			m_incrVer = incrVer;
			m_FVer = FVer;
			m_PVer = PVer;
			m_prop = prop;
			m_showCmd = showCmd;
			m_AVer = AVer;
			m_incrBuildNum = incrBuildNum;
			m_postProcess = postProcess;
			m_readOnly = readOnly;
			m_parseOutput = parseOutput;
			m_targDir = targDir;
			m_logLevel = logLevel;
			m_projFlag = projFlag;
			m_maxCPU = maxCPU;
		}
		#endregion

		#region Properties
		// Project filename.
		public string Filename { get { return m_filename; } }

		// Does the passed solution config name match the solution configuration?
		public bool ConfigMatches(string name)
		{
			// An empty name never matches; an empty solution config matches everything.
			if (name.Length == 0)
				return false;
			if (SolutionConfig.Length == 0)
				return true;
			if (name.ToLower() == SolutionConfig.ToLower())
				return true;
			// SolutionConfig is treated as a regular expression and must match the whole name,
			// e.g. "Rel.*" matches "Release". The compiled expression is cached because the config
			// never changes.
			if (m_cfgExpr == null)
				m_cfgExpr = new Regex(SolutionConfig, RegexOptions.IgnoreCase);
			return m_cfgExpr.Match(name).Length == name.Length;
		}

		/// <summary>
		/// Normalises "Any CPU" to "AnyCPU" on both sides so either spelling matches. A name
		/// without a platform also matches the config's configuration part, e.g. "Debug" matches
		/// "Debug|Win32".
		/// </summary>
		public bool ConfigMatches(string name, string config)
		{
			name = name.Replace("Any CPU", "AnyCPU");
			config = config.Replace("Any CPU", "AnyCPU");
			if (name.Length == 0)
				return false;
			if (config.Length == 0)
				return true;
			if (name.ToLower() == config.ToLower())
				return true;
			string configNoPlatform = ConfigWithoutPlatform(config);
			if (name.IndexOf('|') < 0 && configNoPlatform != config &&
				name.ToLower() == configNoPlatform.ToLower())
				return true;
			// Falls back to config as a whole-name regular expression; this is compiled on every
			// call, unlike the cached one above.
			Regex cfgExpr = new Regex(config, RegexOptions.IgnoreCase);
			return (cfgExpr.Match(name).Length == name.Length);
		}

		/// <summary>
		/// Retries with spaces removed from config, so "Release Static" can match "ReleaseStatic".
		/// </summary>
		public bool ConfigMatches(string name, string config, bool compareNoSpace)
		{
			if (ConfigMatches(name, config))
				return true;
			if (compareNoSpace)
			{
				// Shorten the config name by removing spaces.
				string newConfig = config.Replace(" ", "");
				return ConfigMatches(name, newConfig);
			}
			return false;
		}

		// Does the config (such as release) match any of the given project names (such as ProjB|Win32)?
		public bool ConfigMatches(string config, StringCollection names, bool compareNoSpace)
		{
			foreach (string name in names)
				if (ConfigMatches(config, name, compareNoSpace))
					return true;
			return false;
		}

		// Given a config in the form "configuration|platform", return only the configuration part.
		public static string ConfigWithoutPlatform(string config)
		{
			// A leading '|' (index 0) is not treated as a separator, so the whole string is
			// returned.
			if (config.IndexOf('|') > 0)
				return config.Substring(0, config.IndexOf('|'));
			return config;
		}

		// Given a config in the form "configuration|platform", return only the platform part.
		public static string PlatformWithoutConfig(string config)
		{
			if (config.IndexOf('|') > 0)
				return config.Substring(config.IndexOf('|') + 1);
			return "";
		}

		// Solution configuration.
		public string SolutionConfig { get { return m_config; } }
		// True if no build is to be performed.
		public bool NoBuild { get { return m_noBuild; } }
		// True if build command is to be logged.
		public bool ShowCmd { get { return m_showCmd; } }
		// True to set/increment the version resource.
		public bool SetAttr { get { return m_attr; } }
		// True if the BaseAddress is to be set.
		public bool SetBaseAddr { get { return m_setAddr; } }
		// Base address to be set. (VS.NET only.)
		public string BaseAddr { get { return m_baseAddr; } }
		// Build options.
		public string Options { get { return m_options; } }
		// Location to parse build output.
		public string Location { get { return m_location; } }
		// Parse build output?
		public bool ParseOutput { get { return m_parseOutput; } }
		// Set the assembly version? (VS.NET only.)
		public bool SetVer { get { return m_setVer; } }
		// Increment the version rather than setting it?
		public bool IncrVer { get { return m_incrVer; } }
		// Should the file version be set?
		public bool FileVer { get { return m_FVer; } }
		// Should the product version be set?
		public bool ProductVer { get { return m_PVer; } }
		// Should the assembly version be set?
		public bool AssemblyVer { get { return m_AVer; } }
		// Version to be set. (Only required if `setVersion' if true and incrVer is false).
		public string Version { get { return m_version; } }
		// Should the build number be incremented?
		public bool IncrBuildNum { get { return m_incrBuildNum; } }
		// Get assembly properties to be set. If null, do not set the properties.
		public string[] Properties
		{
			// Returns a fresh array each call so callers may clear entries freely. m_prop must not
			// be null here; check HasProperties first.
			get
			{
				string[] cloneProp = new string[m_prop.Length];
				for (int i = 0; i < m_prop.Length; ++i)
					cloneProp[i] = m_prop[i] != null ? (string) m_prop[i].Clone() : null;
				return cloneProp;
			}
		}
		public bool HasProperties { get { return m_prop != null; } }
		// Should post-process activities be performed?
		public bool PostProcess { get { return m_postProcess; } }
		// Should read-only attribute be forced?
		public bool ReadOnly { get { return m_readOnly; } }

		// Target directory name for build. Used in Deploy or Upgrade modes to tell build log
		// manager where the DLLs have been copied to.
		public string TargetDir { get { return m_targDir; } }

		// Log level for this project.
		public int LogLevel { get { return m_logLevel; } }
		// Project file flag.
		public bool ProjFlag { get { return m_projFlag; } }
		// MaxCPUCount.
		public string MaxCPU { get { return m_maxCPU; } }

		/// <summary>
		/// Build type. The values must keep the integer order used by the buildType constructor
		/// argument, which is cast directly.
		/// </summary>
		public enum BuildTypeEnum
		{
			Build,
			Rebuild,
			Clean,
			Deploy,
			Upgrade,
			WebPublish,
			Package
		};

		// Build type: 0 = build, 1 = rebuild, 2 = clean, 3 = deploy, 4 = upgrade.
		// Default is build (0).
		public BuildTypeEnum BuildType { get { return m_buildType; } }
		#endregion

		#region Implementation
		// Solution configuration.
		private string		m_config;
		// Don't build the project.
		private	bool		m_noBuild;
		// Log build command?
		private bool		m_showCmd;
		// Set version attribute.
		private bool		m_attr;
		// Set base address?
		private bool		m_setAddr;
		// Base address to be set.
		private string		m_baseAddr;
		// Build options.
		private string		m_options;
		// Location to parse for build output.
		private string		m_location;
		// Parse build output?
		private bool		m_parseOutput;
		// Set the assembly version?
		private	bool		m_setVer;
		// Increment the version rather than setting it.
		private	bool		m_incrVer;
		// Should the file version be set?
		private bool		m_FVer;
		// Should the product version be set?
		private bool		m_PVer;
		// Should the assembly version be set?
		private bool		m_AVer;
		// Version to be set. (Only required if `setVersion' if true and incrVer is false).
		private	string		m_version;
		// Should the build number be incremented?
		private bool		m_incrBuildNum;
		// Properties to be set. If null, do not set the properties.
		private string[]	m_prop;
		// Should post-process activties be performed?
		private bool		m_postProcess;
		// Is force-read-only attribute requested?
		private bool		m_readOnly;
		// Build type: 0 = build, 1 = rebuild, 2 = clean, 3 = deploy, 4 = upgrade.
		// Default is build (0).
		private	BuildTypeEnum	m_buildType;
		// Project file name.
		private string		m_filename;

		// Cache this to speed up the regular expression comparison.
		private	Regex		m_cfgExpr;
		// Target directory name.
		private string		m_targDir;
		// Log level.
		private int			m_logLevel;
		// Project file flag.
		private bool		m_projFlag;
		// Max CPU count.
		private string		m_maxCPU;
		#endregion
	}
}
