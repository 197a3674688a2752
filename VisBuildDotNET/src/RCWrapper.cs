using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using VisBuildSvr.Interop;

namespace VisBuildDotNET
{
	internal class RCWrapper : CPropBase, IProp
	{
		#region Public interface
		public RCWrapper(string filename, ConfigData config, Logger logger) : base(filename, config, logger)
		{
		}

		public virtual string GetFileVersion()
		{
			return IntGetVersion("FILEVERSION");
		}

		public virtual string GetProductVersion()
		{
			return IntGetVersion("PRODUCTVERSION");
		}
		#endregion // Public interface
		
		#region Internals
		// assumptions:
		// 1) version numbers separated by commas follow the keyword after whitespace
		// 2) fixed version info fixed must appear in BEGIN/END pairs
		// 3) sub-block info must appear in BEGIN/END pairs
		// 4) en-US block info must appear in a BEGIN/END pair
		// 5) FILEVERSION and PRODUCTVERSION must appear outside of the en-US block
		// 6) the en-US block can appear multiple times
		// 7) the PROP_EXPR is not hyper accurate about key names
		//
		// The format of the resource file is documented at http://msdn2.microsoft.com/en-us/library/aa381058.aspx
		// and also http://msdn2.microsoft.com/en-us/library/aa381049.aspx but neither of these is very
		// clear about the ordering of the Parent node...
		private static readonly string PROP_EXPR = @"(\s*VALUE\s+"")(?<name>[^""]+)("",\s*"")(?<val>[^""]*)("".*)";
		/// <summary>
		/// Matches FILEVERSION or PRODUCTVERSION followed by digits, commas and spaces.
		/// "FILEVERSION 1,2,3,4" gives the value "1,2,3,4".
		/// </summary>
		private static readonly string VER_EXPR  = @"(\s*)(?<name>FILEVERSION|PRODUCTVERSION)(\s+)(?<val>[0-9][0-9,\s]+)(.*)";
		/// <summary>
		/// The index in RC_PROP_KEY must match the slot of the same property in
		/// ConfigData.Properties.
		/// </summary>
		private static readonly string[] RC_PROP_KEY = {"Comments", "CompanyName", "FileDescription", "LegalCopyright", "LegalTrademarks", "ProductName", "PrivateBuild", "SpecialBuild"};	// must be in same order as configdata.PropertyEnum!
		private static readonly string RE_VERINFO = @"\s*\w+\s+VERSIONINFO\s*.*";
		private static readonly string RE_VERBEGIN = @"\s*BEGIN\s*.*";
		private static readonly string RE_VEREND = @"\s*END\s*.*";

		private string IntGetVersion(string key)
		{
			string version = "";
			
			Stream stream = File.OpenRead(m_filename);
			using (StreamReader reader = new StreamReader(stream, Encoding.Default))		// need to specify the encoding to avoid exceptions (if we cast to byte then ResMerge barfs with exceptions)
			{
				string line;
				int numBegins = 0;				// the number of "BEGIN" statements seen
				bool verSeen = false;			// did we see a VERSIONINFO
				Regex verRE = new Regex(VER_EXPR, RegexOptions.IgnoreCase);
				
				while ((line = reader.ReadLine()) != null)
				{
					if (!verSeen)						// if we haven't seen a versioninfo line
					{
						if (line.Length > 0)			// and this appears to be one
						{
							Match match = Regex.Match(line, RE_VERINFO, RegexOptions.IgnoreCase);
							if (match.Length == line.Length)
								verSeen = true;
						}
						continue;
					}
					
					if (line.Length > 0)			// note that an empty line would otherwise count as a full match
					{
						Match match = Regex.Match(line, RE_VERBEGIN, RegexOptions.IgnoreCase);
						if (match.Length == line.Length)
							numBegins++;
						else 
						{
							match = Regex.Match(line, RE_VEREND, RegexOptions.IgnoreCase);
							if (match.Length == line.Length)
							{
								// The block ends when the depth returns to zero. Lines after it
								// are ignored until the next VERSIONINFO.
								if (--numBegins == 0)
								{
									verSeen = false;
									continue;
								}
							}
						}
					}

					// Check to see if the line has a version
					if (numBegins <= 2)
					{
						Match match = verRE.Match(line);
						if (match.Success && match.Length == line.Length)
						{
							// And if we found one update it if required
							string name = match.Groups["name"].Value;
							string val  = match.Groups["val"].Value;

							if (String.Compare(name, key, true) == 0)
							{
								version = val.Replace(',', '.').Replace(" ", "");
								break;
							}
						}
					}
				}
			}

			return version;
		}

		public virtual string GetAssemblyVersion()
		{
			return "";
		}

		/// <summary>
		/// Only string VALUE lines deeper than two BEGINs are changed. Properties never found are
		/// added just before the END that brings the depth back to 2. The file is kept only if
		/// something changed.
		/// </summary>
		public virtual bool SetProperties(Builder builder)
		{
			using (FileMangler mangler = new FileMangler(m_filename, m_config.ReadOnly))
			{
				string line;
				int numBegins = 0;				// the number of "BEGIN" statements seen
				bool verSeen = false;			// did we see a VERSIONINFO
				Regex propRE = new Regex(PROP_EXPR, RegexOptions.IgnoreCase);
	
				string[] props = m_config.Properties;
				string log = "setting properties...";
				bool modified = false;
								
				while ((line = mangler.FileIn.ReadLine()) != null)
				{
					if (verSeen)									// if we're inside a BEGIN/END block
					{
						if (line.Length > 0 && Regex.Match(line, RE_VERBEGIN, RegexOptions.IgnoreCase).Length == line.Length)
						{
							numBegins++;
						}
						
						else if (line.Length > 0 && Regex.Match(line, RE_VEREND, RegexOptions.IgnoreCase).Length == line.Length)
						{
							// Add any missing properties right before the en-US block ends
							if (--numBegins == 2)
							{
								for (int i = 0; i < props.Length; i++)
								{
									if (props[i] != null)
									{
										m_logger.LogIf(builder, log, ref modified);
										mangler.FileOut.WriteLine("            VALUE \"{0}\", \"{1}\"", RC_PROP_KEY[i], props[i]);
										// The slot is cleared so the property is written only
										// once, even if there are more blocks.
										props[i] = null;
									}
								}
							}
						
							// Exit the block if we handled all of the BEGIN and ENDs
							else if (numBegins == 0)
								verSeen = false;
						}

						// Check to see if the line has a property
						else if (numBegins > 2)									// need to wait until en-US block so that we ignore prop names in other blocks
						{
							Match match = propRE.Match(line);
							if (match.Success && match.Length == line.Length)
							{
								// And if we found one update it if required
								string name = match.Groups["name"].Value;
								string val  = match.Groups["val"].Value;

								for (int i = 0; i < props.Length; i++)
								{
									if (name == RC_PROP_KEY[i] && props[i] != null)
									{
										string prop = props[i];
										// The slot is cleared even when the value already matches,
										// so it is not added again later.
										props[i] = null;
										if (prop != val)
										{
											m_logger.LogIf(builder, log, ref modified);
											line = propRE.Replace(line, @"$1${name}${2}" + prop + @"${3}");
										}
										break;
									}
								}
							}
						}
					}
					else if (line.Length > 0 && Regex.Match(line, RE_VERINFO, RegexOptions.IgnoreCase).Length == line.Length)
						verSeen = true;

					mangler.FileOut.WriteLine(line);
				}
				
				if (modified)
					mangler.Keep();
	
				return modified;
			}
		}
			
		/// <summary>
		/// Fixed-info lines at depth 2 or less are matched with VER_EXPR. String lines deeper than
		/// that are matched with PROP_EXPR, so VALUE lines whose name is FileVersion or
		/// ProductVersion change too.
		/// </summary>
		public virtual bool SetVersions(Builder builder)
		{
			using (FileMangler mangler = new FileMangler(m_filename, m_config.ReadOnly))
			{
				string line;
				bool verSeen = false;			// did we see a VERSIONINFO
				bool modifiedRes = false;
				int numBegins = 0;				// the number of "BEGIN" statements seen
				Regex propRE = new Regex(PROP_EXPR, RegexOptions.IgnoreCase);
				Regex verRE = new Regex(VER_EXPR, RegexOptions.IgnoreCase);
				
				while ((line = mangler.FileIn.ReadLine()) != null)
				{
					if (verSeen)									// if we're inside a BEGIN/END block
					{
						if (line.Length > 0 && Regex.Match(line, RE_VERBEGIN, RegexOptions.IgnoreCase).Length == line.Length)
						{
							numBegins++;
						}
						
						else if (line.Length > 0 && Regex.Match(line, RE_VEREND, RegexOptions.IgnoreCase).Length == line.Length)
						{
							if (--numBegins == 0)
								verSeen = false;
						}
						
						else if (numBegins > 2)
						{
							UpdateVersion(propRE, ref line, m_config.IncrVer, ref modifiedRes, builder, false);
						}
						else
						{
							UpdateVersion(verRE, ref line, m_config.IncrVer, ref modifiedRes, builder, true);
						}
					}
					else if (line.Length > 0 && Regex.Match(line, RE_VERINFO, RegexOptions.IgnoreCase).Length == line.Length)
						verSeen = true;

					mangler.FileOut.WriteLine(line);
				}

				if (modifiedRes)
					mangler.Keep();

				return modifiedRes;
			}
		}
		
		private void UpdateVersion(Regex expr, ref string line, bool incrOnly, ref bool logVer, Builder builder, bool raw)
		{
			string log = (incrOnly ? "incrementing" : "setting") + " version...";
			string ourVersion = (raw && !incrOnly) ? m_config.Version.Replace('.', ',') : m_config.Version;
			
			// Check to see if the line has a version
			Match match = expr.Match(line);
			if (match.Success && match.Length == line.Length)
			{
				// And if we found one update it if required
				string name = match.Groups["name"].Value;
				string val  = match.Groups["val"].Value;

				if (m_config.FileVer && String.Compare(name, "FILEVERSION", true) == 0 || m_config.ProductVer && String.Compare(name, "PRODUCTVERSION", true) == 0)
				{
					// Increment mode always rewrites and logs the line. Set mode only does so when
					// the value differs.
					if (incrOnly)
					{
						m_logger.LogIf(builder, log, ref logVer);
						line = expr.Replace(line, @"$1${name}${2}" + StringExt.IncrVer(val, m_config.IncrBuildNum) + "$3");
					}
					else if (ourVersion != val)
					{
						m_logger.LogIf(builder, log, ref logVer);
						line = expr.Replace(line, @"$1${name}${2}" + ourVersion + "$3");
					}
				}
			}
		}

		#endregion // Internals
	}
}
