using VisBuildSvr.Interop;
using System.Xml;

namespace VisBuildDotNET
{
	/// <summary>
	/// Wrapper around Visual Studio proj file
	/// </summary>
	class ServiceProjectWrapper : ProjectBase
	{
		/// <summary>
		/// Initializes object with given file
		/// </summary>
		public ServiceProjectWrapper(string filename, ConfigData configData, string projConfig) : base(filename, configData, projConfig)
		{
			LoadInfo(false);
		}

		/// <summary>
		/// Loads basic info from project file
		/// </summary>
		void LoadInfo(bool configsOnly)
		{
			ResetConfigs();

			XmlDocument doc = new XmlDocument();
			doc.Load(LocalFilename);
			ParseProject(doc, configsOnly);
		}

		///<summary>
		///Parse a MSI project settings
		///</summary>
		void ParseProject(XmlDocument doc, bool configsOnly)
		{

			XmlNodeList nodes = doc.DocumentElement.SelectNodes("Configurations/Configuration");
			foreach (XmlNode node in nodes)
			{
				// Assumes every Configuration has a Name with text; a missing one throws.
				string szName = node.SelectSingleNode("Name").FirstChild.Value;
				XmlNode platform = node.SelectSingleNode("Platform");
				// Configuration names take the "Name|Platform" form when a platform is given,
				// otherwise just the name; no output file is recorded.
				AddConfig(platform != null ? szName + '|' + platform.FirstChild.Value : szName, "");
			}
		}

		protected override bool SetTargetDir(Builder builder)
		{
			// Service projects are never rewritten, so these report no change.
			return false;
		}

		protected override void SetBaseAddr(Builder builder)
		{
		}
	}
}
