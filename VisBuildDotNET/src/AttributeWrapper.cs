using System;
using System.IO;
using System.Text.RegularExpressions;
using Interop = VisBuildSvr.Interop;

namespace VisBuildDotNET
{
	internal class AttributeWrapper : CPropBase, IProp, IProjBase
	{
		public AttributeWrapper(string filename,
								ConfigData config,
								Logger logger) : base(filename, config, logger)
		{
			InitType();
		}

		/// <summary>
		/// Picks the attribute syntax from the file extension; any unlisted extension is treated as
		/// C#.
		/// </summary>
		private void InitType()
		{
			string ext = Path.GetExtension(m_filename).ToLower();

			m_type = SourceFileType.CSharp;
			if (ext == ".vb")
				m_type = SourceFileType.VBNet;
			else if (ext == ".jsl")
				m_type = SourceFileType.JSharp;
			else if (ext == ".cpp")
				m_type = SourceFileType.CPP;
			else if (ext == ".pas")
				m_type = SourceFileType.Pascal;
			else if (ext == ".cs")
				m_type = SourceFileType.CSharp;
		}

		private enum SourceFileType
		{
			CSharp,
			VBNet,
			JSharp,
			CPP,
			Pascal
		};

		private SourceFileType m_type;

		/// <summary>
		/// Order matters: index i here pairs with index i of ConfigData.Properties, so both arrays
		/// must keep the same order.
		/// </summary>
		private static readonly string[] AI_PROP_KEY = new string[]
		{
			"AssemblyDescription",
			"AssemblyCompany",
			"AssemblyTitle",
			"AssemblyCopyright",
			"AssemblyTrademark",
			"AssemblyProduct",
			"AssemblyConfiguration",
			"AssemblyCulture",
		};

		private const string	PVER = "AssemblyInformationalVersion";
		private const string	FVER = "AssemblyFileVersion";
		private const string	AVER = "AssemblyVersion";

		public virtual string GetFileVersion()
		{
			return GetAssemblyAttribute(m_filename, FVER);
		}

		public virtual string GetProductVersion()
		{
			return GetAssemblyAttribute(m_filename, PVER);
		}

		public virtual string GetAssemblyVersion()
		{
			return GetAssemblyAttribute(m_filename, AVER);
		}

		/// <summary>
		/// Returns the value of the first full-line attribute whose stripped name equals attr, or
		/// an empty string when none is found.
		/// </summary>
		private	string GetAssemblyAttribute(string filename, string attr)
		{
			string vers = "";

			Stream fi = File.OpenRead(filename);
			using (StreamReader fin = new StreamReader(fi, System.Text.Encoding.Default))
			{
				Regex assemblyRegex = AssemblyRegex();
				string line;
				while ((line = fin.ReadLine()) != null)
				{
					Match ma = assemblyRegex.Match(line);
					if (ma.Success)
					{
						// Match must cover entire attribute to be accepted. This avoids a false-positive with
						// Pascal executable files where the regex is applied to the start of the file that
						// contains the *.bpl filename that follows the main application program name.
						if (ma.Length == line.Length)
						{
							string name = StripAttr(ma.Groups["name"].Value);
							if (name == attr)
							{
								vers = ma.Groups["val"].Value;
								break;
							}
						}
					}
				}
			}
			return(vers);
		}

		/// <summary>
		/// Builds a pattern with group 1 as the prefix up to the name, group 2 as the open
		/// parenthesis and quote, and group 3 as the closing quote to end of line. Replacements
		/// rely on these numbers, so keep the unnamed groups in this order.
		/// </summary>
		private string AssemblyRegex(string beg, string end, string assem, string val, bool colonSep)
		{
			string attr =
				String.Concat
				(
					"(\\s*", beg, "\\s*", assem, (colonSep ? "[^:]*:" : ""), "\\s*)",
					"(?<name>[^(\\s]+)",
					"(\\s*\\([^", GetQuoteChar(), "]*", GetQuoteChar(), ")",
					"(?<val>", val, ")",
					"(", GetQuoteChar(), "[^)]*\\)\\s*", end, ".*)"
				);
			return(attr);
		}

		/// <summary>
		/// The value pattern stops at an unescaped quote; VB escapes a quote by doubling it and
		/// C-style files by a backslash. VB is matched without case because its keywords are
		/// case-insensitive.
		/// </summary>
		private Regex AssemblyRegex()
		{
			Regex r;
			switch (m_type)
			{
				case SourceFileType.JSharp:
					// /** @assembly Attr(Val) */
					r = new Regex(AssemblyRegex("/\\*\\*", "\\*/", "\\@assembly", "[^\"]*", false));
					break;

				case SourceFileType.VBNet:
					// <Assembly: Attr(Val)>
					r = new Regex(AssemblyRegex("<", ">", "Assembly", "(?:[^\"]|\"\")*", true),
						RegexOptions.IgnoreCase);
					break;

				default:
					// [assembly: Attr(Val)]
					r = new Regex(AssemblyRegex("\\[", "\\]", "assembly", "(?:[^\"]|\\\\\")*", true));
					break;
			}
			return(r);
		}

		/// <summary>
		/// C++ and Pascal share the C# prefix; only J# and VB differ.
		/// </summary>
		private string AssemblyAttrPrefix()
		{
			string pre = "[assembly: ";

			switch (m_type)
			{
				case SourceFileType.JSharp:
					pre = "/** @assembly ";
					break;

				case SourceFileType.VBNet:
					pre = "<Assembly: ";
					break;
			}
			return(pre);
		}

		/// <summary>
		/// C++ needs a trailing semicolon after the attribute, so it gets "];" rather than "]".
		/// </summary>
		private string AssemblyAttrSuffix()
		{
			string suf = "]";

			switch (m_type)
			{
				case SourceFileType.VBNet:
					suf = ">";
					break;
				case SourceFileType.JSharp:
					suf = " */";
					break;

				case SourceFileType.CPP:
					suf = "];";
					break;
			}
			return(suf);
		}

		/// <summary>
		/// Removes the first "Attribute" and everything after it, then any namespace qualifier, so
		/// "System.Reflection.AssemblyTitleAttribute" becomes "AssemblyTitle". The pos &gt; 0 tests
		/// leave a name that starts with either token unchanged.
		/// </summary>
		private string StripAttr(string name)
		{
			// Strip off 'Attribute' from end (which optional in VB.NET) and namespace qualifiers
			int pos = name.IndexOf("Attribute");
			if (pos > 0)
				name = name.Substring(0, pos);
			pos = name.LastIndexOf('.');
			if (pos > 0)
				name = name.Substring(pos + 1);
			return(name);
		}

		/// <summary>
		/// Pascal string literals use single quotes; all other supported languages use double
		/// quotes.
		/// </summary>
		private string GetQuoteChar()
		{
			return(m_type == SourceFileType.Pascal ? "'" : "\"");
		}

		/// <summary>
		/// Writes every property still non-null, i.e. not already found in the file, as a new
		/// attribute line. The first write logs msg once via logProp.
		/// </summary>
		private void AppendProperties(ref string[] props, ref bool logProp, ref string msg, FileMangler fm,
									  Interop.Builder builder)
		{
			for (int i = 0; i < props.Length; ++i)
				if (props[i] != null)
				{
					// Because the message is logged on first change, logProp doubles as the "file
					// changed" flag.
					m_logger.LogIf(builder, msg, ref logProp);
					fm.FileOut.WriteLine(AssemblyAttrPrefix() + AI_PROP_KEY[i] + "Attribute(" +
						GetQuoteChar() + props[i] + GetQuoteChar() + ")" + AssemblyAttrSuffix());
				}
		}


		/// <summary>
		/// Rewrites matching attribute values and appends missing ones. The file is replaced only
		/// if something changed; returns whether it did.
		/// </summary>
		public virtual bool SetProperties(Interop.Builder builder)
		{
			bool logProp = false;

			if (PathEx.IsURI(m_filename))
			{
				m_logger.LogIf(builder, "not setting properties (cannot update URI files)...", ref logProp);
				return false;
			}
			
			using (FileMangler fm = new FileMangler(m_filename, m_config.ReadOnly))
			{
				// `Regex' object matches both forms as the results are the same.
				Regex assemblyRegex = AssemblyRegex();

				string msg = "setting properties...";
				string line;
				// Properties returns a copy, so nulling entries below does not alter the
				// configuration.
				string[] props = m_config.Properties;

				bool skip = false;
				while ((line = fm.FileIn.ReadLine()) != null)
				{
					Match ma = assemblyRegex.Match(line);
					if (ma.Success)
					{
						// Match must cover entire attribute to be accepted. This avoids a false-positive with
						// Pascal executable files where the regex is applied to the start of the file that
						// contains the *.bpl filename that follows the main application program name.
						if (ma.Length == line.Length)
						{
							string name = StripAttr(ma.Groups["name"].Value);
							string valStr = ma.Groups["val"].Value;
							for (int i = 0; i < props.Length; ++i)
							{
								if (name == AI_PROP_KEY[i] && props[i] != null)
								{
									// This was the property so may as well erase it as we won't be looking
									// for it again.
									string newVal = props[i];
									// Clearing the entry marks it handled so AppendProperties will
									// not add it again, even when the value was already equal.
									props[i] = null;

									if (newVal != valStr)
									{
										m_logger.LogIf(builder, msg, ref logProp);
										// Replace the existing value.
										line = assemblyRegex.Replace(line, "$1${name}${2}" + newVal + "$3");
										break;
									}
								}
							}
						}
					}
					// In Pascal, attributes must precede the implementation section, so missing
					// ones are inserted just before that line, only once.
					if (!skip && m_type == SourceFileType.Pascal &&
						line.ToLower().StartsWith("implementation"))
					{
						skip = true;
						AppendProperties(ref props, ref logProp, ref msg, fm, builder);
					}
					fm.FileOut.WriteLine(line);
				}

				// For other languages, or a Pascal file with no implementation line, missing
				// attributes go at the end.
				if (!skip)
					AppendProperties(ref props, ref logProp, ref msg, fm, builder);

				if (logProp)
				   fm.Keep();
				return(logProp);
			}
		}

		/// <summary>
		/// Appends any requested version attribute not found in the file. When incrementing, there
		/// is no value to increment, so it starts at 1.0.0.0.
		/// </summary>
		private void AppendVersions(ref bool fileVer, ref bool prodVer, ref bool assemVer, FileMangler fm, ref bool logVer,
									ref string msg, Interop.Builder builder)
		{
			if (!fileVer && m_config.FileVer)
			{
				m_logger.LogIf(builder, msg, ref logVer);
				fm.FileOut.WriteLine(AssemblyAttrPrefix() + "AssemblyFileVersionAttribute(" +
					GetQuoteChar() + (m_config.IncrVer ? "1.0.0.0" : m_config.Version) + GetQuoteChar() + ")" +
					AssemblyAttrSuffix());
			}
			if (!prodVer && m_config.ProductVer)
			{
				m_logger.LogIf(builder, msg, ref logVer);
				fm.FileOut.WriteLine(AssemblyAttrPrefix() + "AssemblyInformationalVersionAttribute(" +
					GetQuoteChar() + (m_config.IncrVer ? "1.0.0.0" : m_config.Version) + GetQuoteChar() + ")" +
					AssemblyAttrSuffix());
			}
			if (!assemVer && m_config.AssemblyVer)
			{
				m_logger.LogIf(builder, msg, ref logVer);
				fm.FileOut.WriteLine(AssemblyAttrPrefix() + "AssemblyVersionAttribute(" +
					GetQuoteChar() + (m_config.IncrVer ? "1.0.0.0" : m_config.Version) + GetQuoteChar() + ")" +
					AssemblyAttrSuffix());
			}
		}

		/// <summary>
		/// Sets or increments the file, product and assembly version attributes, appending those
		/// not present. The file is kept only when a change was logged.
		/// </summary>
		public virtual bool SetVersions(Interop.Builder builder)
		{
			bool logVer = false;

			if (PathEx.IsURI(m_filename))
			{
				m_logger.LogIf(builder, "not updating version (cannot update URI files)...", ref logVer);
				return false;
			}
			
			using (FileMangler fm = new FileMangler(m_filename, m_config.ReadOnly))
			{
				// `Regex' object matches both forms as the results are the same.
				Regex assemblyRegex = AssemblyRegex();

				string msg = (m_config.IncrVer ? "incrementing" : "setting") + " version...";
				string line;
				bool fileDone = false;
				bool prodDone = false;
				bool assemDone = false;
				bool skip = false;
				while ((line = fm.FileIn.ReadLine()) != null)
				{
					Match ma = assemblyRegex.Match(line);
					if (ma.Success)
					{
						// Match must cover entire attribute to be accepted. This avoids a false-positive with
						// Pascal executable files where the regex is applied to the start of the file that
						// contains the *.bpl filename that follows the main application program name.
						if (ma.Length == line.Length)
						{
							string name = StripAttr(ma.Groups["name"].Value);
							string valStr = ma.Groups["val"].Value;
							
							// Only attributes selected in the configuration are touched, and only
							// those are marked done.
							if (m_config.FileVer && name == FVER || m_config.ProductVer && name == PVER ||
								m_config.AssemblyVer && name == AVER)
							{
								if (name == FVER)
									fileDone = true;
								else if (name == PVER)
									prodDone = true;
								else
									assemDone = true;

								// Incrementing always counts as a change, even if IncrVer returns
								// the value unchanged for a non-numeric part.
								if (m_config.IncrVer)
								{
									m_logger.LogIf(builder, msg, ref logVer);
									// Replace the existing value incremented by 1.
									line = assemblyRegex.Replace(line, "$1${name}${2}" +
									StringExt.IncrVer(valStr, m_config.IncrBuildNum) + "$3");
								}
								else if (m_config.Version != valStr)
								{
									m_logger.LogIf(builder, msg, ref logVer);
									// Replace the existing value.
									line = assemblyRegex.Replace(line, "$1${name}${2}" + m_config.Version + "$3");
								}
							}
						}
					}
					// Same Pascal rule as in SetProperties: insert missing versions before the
					// implementation line.
					if (!skip && m_type == SourceFileType.Pascal &&
						line.ToLower().StartsWith("implementation"))
					{
						AppendVersions(ref fileDone, ref prodDone, ref assemDone, fm, ref logVer, ref msg, builder);
						skip = true;
					}
					fm.FileOut.WriteLine(line);
				}
				// If still not appended, append now.
				if (!skip)
					AppendVersions(ref fileDone, ref prodDone, ref assemDone, fm, ref logVer, ref msg, builder);

				if (logVer)
					fm.Keep();
				return(logVer);
			}
		}
	}
}
