/*
 * Wraps a setup project whose text lines hold quoted "key" = "n:value" pairs. It offers fixed
 * Debug and Release configurations with empty targets and declines output directory and base
 * address changes with a skipped log step. The product version is read from the first whole-line
 * ProductVersion match and reported as both file and product version. SetVersions streams the file
 * line by line through FileMangler, rewriting only that value.
 */
#region Using Directives

using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using VisBuildSvr.Interop;

#endregion

namespace VisBuildDotNET
{
	internal class VDProjectWrapper : ProjectBase
	{
		#region "Class Constructors"
		public VDProjectWrapper(string filename, ConfigData configData,
			string projConfig) : base(filename, configData, projConfig)
		{
			LoadInfo(false);
		}
		#endregion

		#region "Protected Members"
		/// <summary>
		/// The two unnamed groups, $1 and $2 in a replacement, keep the text around the value so
		/// replacement rewrites only the version after "8:".
		/// </summary>
		private const string VER_EXPR = @"(\s*""ProductVersion""\s*=\s*""8:)(?<val>[^""]+)(""\s*)";
		
		private void LoadInfo(bool configsOnly)
		{
			ResetConfigs();
			AddConfig("Debug", "");
			AddConfig("Release", "");
		}

		protected override bool SetTargetDir(Builder builder)
		{
			builder.LogMessage2("Not setting output directory (Setup " +
				"projects not supported)...", LogLevelEnum.vbldLogLevelNormal,
				StepStatusEnum.vbldStepStatSkipped, false);
			return false;
		}

		protected override void SetBaseAddr(Builder builder)
		{
			builder.LogMessage2("Not setting base address (Setup " +
				"projects not supported)...", LogLevelEnum.vbldLogLevelNormal,
				StepStatusEnum.vbldStepStatSkipped, false);
		}

		public override string GetFileVersion()
		{
			string fileVer = "";

			Stream setup = File.OpenRead(Filename);
			using (StreamReader sr = new StreamReader(setup, Encoding.Default))
			{
				Regex re = new Regex(VER_EXPR);

				string line;
				while ((line = sr.ReadLine()) != null)
				{
					Match m = re.Match(line);

					// The match must span the whole line because the pattern is not anchored; the
					// first such line wins, and an empty string is returned if none matches.
					if (m.Success && m.Length == line.Length)
					{
						fileVer = m.Groups["val"].Value;
						break;
					}
				}
			}

			return fileVer;
		}

		public override string GetProductVersion()
		{
			return GetFileVersion();
		}

		public override string GetAssemblyVersion()
		{
			return "";
		}

		protected override bool SetVersions(Builder builder)
		{
			if (m_config.ProductVer)
			{
				Regex re = new Regex(VER_EXPR);
				string message = (m_config.IncrVer ? "incrementing" : "setting")
					+ " product version...";

				bool progressLogged = false;
				string newProdVer = "";
				
				if (!m_config.IncrVer)
				{
					newProdVer = m_config.Version;

					if (newProdVer.Split('.').Length > 3)
						newProdVer = newProdVer.Substring(0,
							newProdVer.LastIndexOf("."));
				}

				using (FileMangler mangler = new FileMangler(Filename,
					m_config.ReadOnly))
				{
					string line;
					while ((line = mangler.FileIn.ReadLine()) != null)
					{
						Match m = re.Match(line);

						if (m.Success && m.Length == line.Length)
						{
							string prodVer = m.Groups["val"].Value;

							// Incrementing rewrites every matching line; fixed mode rewrites only
							// lines whose version differs.
							if (m_config.IncrVer)
							{
								m_logger.LogIf(builder, message,
									ref progressLogged);

								line = re.Replace(line, "${1}" +
									StringExt.IncrVer(prodVer, m_config.IncrBuildNum) + "$2");
							}
							else if (newProdVer != prodVer)
							{
								m_logger.LogIf(builder, message,
									ref progressLogged);

								line = re.Replace(line,  "${1}" +
									newProdVer + "$2");
							}
						}

						// Every line is copied to the output, changed or not, so the whole file is
						// rewritten.
						mangler.FileOut.WriteLine(line);
					}

					// progressLogged doubles as the change flag: Keep is called only when a line
					// was rewritten.
					if (progressLogged)
						mangler.Keep();

					return progressLogged;
				}
			}

			return false;
		}

		protected override bool ParsesTarget()
		{
			return false;
		}

		public static string GetVSVersion(string filename)
		{
			Stream project = File.OpenRead(filename);
			using (StreamReader sr = new StreamReader(project, Encoding.Default))
			{
				Regex re = new Regex(@"(\s*""VSVersion""\s*=\s*""3:)(?<val>\d+)(""\s*)");

				string line;
				while ((line = sr.ReadLine()) != null)
				{
					Match m = re.Match(line);

					if (m.Success && m.Length == line.Length)
					{
						string tmp = m.Groups["val"].Value;
						// E.g. "3:800" gives tmp "800", returned as "8" + "." + "0" = "8.0"; the
						// second character is dropped.
						return tmp.Substring(0, 1) + "." + tmp.Substring(2);
					}
				}

				return "";
			}
		}
		#endregion
	}
}
