/*
 * Wraps a Visual C++ XML project file: on construction it reads each Configuration element,
 * derives the full path of the binary it builds and registers it with AddConfig, then walks the
 * Files tree so every source file reaches ProcessFile. The target path comes from the linker's or
 * librarian's OutputFile, or else from the output directory plus the project's base name and an
 * extension chosen by ConfigurationType. SetTargetDir and SetBaseAddr edit the same XML in place
 * and save it with SaveXmlDocument.
 */
#region Using Directives

using System;
using System.IO;
using System.Xml;
using System.Collections;

using VisBuildSvr.Interop;

#endregion

namespace VisBuildDotNET
{
	internal class VCProjectWrapper : ProjectBase
	{
		#region "Class Constructors"
		public VCProjectWrapper(string filename, ConfigData configData,
			string projConfig) : base(filename, configData, projConfig)
		{
			// Full load, configurations plus file list; SetTargetDir later passes true to refresh
			// only the configurations.
			LoadInfo(false);
		}
		#endregion

		#region "Protected Members"
		/// <summary>
		/// Each semicolon-separated sheet is resolved against the project's directory, and missing
		/// files are skipped. Only a sheet's root element is checked, and each match overwrites
		/// outputDir, so the last qualifying sheet wins. An empty list leaves outputDir untouched.
		/// </summary>
		private void HandleInheritedOutDir(string propFiles, ref string outputDir)
		{
			// if there is no output dir defined in the project file(s), then
			// drill down into the inherited property sheets to find one.
			if (propFiles.Length > 0)
			{
				string[] propSheets = propFiles.Split(';');

				foreach(string sheet in propSheets)
				{
					string path = Path.Combine(Path.GetDirectoryName(
						Filename), sheet);

					if (File.Exists(path))
					{
						XmlDocument doc = new XmlDocument();
						doc.Load(path);

						if (XmlUtils.AttrValue(doc.DocumentElement.Attributes["Name"])
							== "OutDir" && doc.DocumentElement.Attributes["OutputDirectory"]
							!= null)
						{
							outputDir = doc.DocumentElement.Attributes["OutputDirectory"].Value;
						}
					}
				}
			}
		}

		private void LoadInfo(bool configsOnly)
		{
			ResetConfigs();

			string projFile = Path.GetFileName(Filename);

			// Base name without extension, e.g. "Tools.vcproj" gives "Tools"; it names the default
			// target file.
			projFile = projFile.Substring(0, projFile.Length -
				Path.GetExtension(Filename).Length);

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(Filename);

			string projName = XmlUtils.AttrValue(xmlDoc.DocumentElement.Attributes["Name"]);

			if (m_config != null)
			{
				XmlNodeList configs = xmlDoc.DocumentElement.SelectNodes(
					"Configurations/Configuration");

				foreach (XmlNode config in configs)
				{
					string configName = XmlUtils.AttrValue(config.Attributes["Name"]);
					string outputDir = XmlUtils.AttrValue(
						config.Attributes["OutputDirectory"]).TrimStart(new char[] { '"' }).TrimEnd(new char[] { '"' });
					int configType = 0;
					try
					{
						// A missing attribute counts as "1", and a non-numeric one leaves 0;
						// DefaultExt maps both to .exe.
						configType = XmlConvert.ToInt32(XmlUtils.AttrValue(
							config.Attributes["ConfigurationType"], "1"));
					}
					catch (FormatException)
					{
					}

					string platformToolset = XmlUtils.AttrValue(
						config.Attributes["PlatformToolset"]);
					

					Hashtable userMacros = ProcessUserMacros(
						XmlUtils.AttrValue(config.Attributes["InheritedPropertySheets"]));

					// if there is no output dir defined in the project file(s), then
					// drill down into the inherited property sheets to find one.
					if (outputDir.Length == 0)
					{
						HandleInheritedOutDir(XmlUtils.AttrValue(
							config.Attributes["InheritedPropertySheets"]), ref outputDir);
					}

					// first look for an output file for the linker tool (.dll|.exe)
					XmlNode node = config.SelectSingleNode("Tool[@Name='VCLinkerTool']");

					// if that's not defined look for a library output file
					if (node == null)
						node = config.SelectSingleNode("Tool[@Name='VCLibrarianTool']");

					string targetFile = "";

					// The tool's OutputFile wins when present; its quotes are stripped and macros
					// expanded against this configuration's directory, name and toolset.
					if (node != null && node.Attributes["OutputFile"] != null)
					{
						string outputFile = node.Attributes["OutputFile"].Value.TrimStart(
							new char[] { '"' }).TrimEnd(new char[] { '"' });

						targetFile = ReplaceEnvVars(outputFile, outputDir, projName,
							configName, userMacros, "", "", "", platformToolset);
					}

					// Fallback, e.g. outputDir "Release" with ConfigurationType 2 gives
					// "Release\Tools.dll".
					if (targetFile.Length == 0)
					{
						targetFile = Path.Combine(outputDir,
							projFile + DefaultExt(configType));
					}

					if (targetFile.Length > 0)
					{
						targetFile = ReplaceEnvVars(targetFile, outputDir, projName,
							configName, userMacros, "", "", "", platformToolset);

						// Path.Combine returns the second part when it is rooted, so absolute
						// targets are kept and relative ones are anchored at the project's
						// directory.
						targetFile = Path.Combine(Path.GetDirectoryName(Filename),
							targetFile);
					}

					AddConfig(configName, targetFile);
				}
			}

			if (!configsOnly)
			{
				ProcessFiles(xmlDoc.DocumentElement["Files"].ChildNodes);
			}
		}

		/// <summary>
		/// Recurses into Filter elements, which only group files, so files at any nesting depth
		/// reach ProcessFile with their RelativePath value.
		/// </summary>
		private void ProcessFiles(XmlNodeList nodes)
		{
			if (nodes != null)
			{
				for (int i = 0; i < nodes.Count; i++)
				{
					if (nodes[i].Name == "File")
					{
						ProcessFile(nodes[i].Attributes["RelativePath"].Value);
					}
					else if (nodes[i].Name == "Filter")
					{
						ProcessFiles(nodes[i].ChildNodes);
					}
				}
			}
		}

		/// <summary>
		/// Points OutputDirectory of each configuration accepted by ConfigMatches at
		/// m_config.TargetDir, skipping ones already equal. The file is saved only on change, and
		/// configurations are then reloaded so their target paths use the new directory.
		/// </summary>
		protected override bool SetTargetDir(Builder builder)
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(Filename);

			bool modified = false;

			XmlNodeList configs = xmlDoc.DocumentElement.SelectNodes(
				"Configurations/Configuration");

			foreach (XmlNode config in configs)
			{
				string name = config.Attributes["Name"].Value;

				if (ConfigMatches(name) && XmlUtils.AttrValue(config.Attributes["OutputDirectory"])
					!= m_config.TargetDir)
				{
					m_logger.LogIf(builder, "Updating output directory for " +
						name + " configuration...");

					((XmlElement)config).SetAttribute("OutputDirectory", m_config.TargetDir);
					modified = true;
				}
			}

			if (modified)
			{
				SaveXmlDocument(xmlDoc, Filename, m_config.ReadOnly);
				LoadInfo(true);
			}

			return modified;
		}

		protected override void SetBaseAddr(Builder builder)
		{
			bool logged = false;
			// An empty BaseAddr selects a random address; otherwise four zeros are appended, e.g.
			// "6000" becomes "0x60000000".
			bool random = m_config.BaseAddr.Length == 0;

			string baseAddr = "0x" + (random ? RandomAddress().ToString("x8") :
				m_config.BaseAddr + "0000");

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(Filename);

			bool modified = false;

			XmlNodeList linkTools = xmlDoc.DocumentElement.SelectNodes(
				"Configurations/Configuration/Tool[@Name='VCLinkerTool']");

			if (linkTools != null)
			{
				foreach (XmlNode tool in linkTools)
				{
					XmlAttribute attr = tool.Attributes["BaseAddress"];

					if (attr == null)
					{
						attr = xmlDoc.CreateAttribute("BaseAddress");
						tool.Attributes.Append(attr);
					}

					// In random mode only empty attributes, including ones just created, are
					// filled, so an address already set is kept; a fixed address overwrites any
					// differing value. logged limits the progress message to one line.
					if ((random && attr.Value.Length == 0) || (!random &&
						baseAddr != attr.Value))
					{
						m_logger.LogIf(builder, "setting base address...",
							ref logged);

						attr.Value = baseAddr;
						modified = true;
					}
				}

				if (modified)
				{
					SaveXmlDocument(xmlDoc, Filename, m_config.ReadOnly);
				}
			}
			else
			{
				m_logger.LogIf(builder, "not setting base address (entry not found)...",
					ref logged);
			}
		}

		private string DefaultExt(int configType)
		{
			if (configType == 2)
			{
				return ".dll";
			}
			else if (configType == 4)
			{
				return ".lib";
			}
			else
			{
				return ".exe";
			}
		}
		#endregion
	}
}
