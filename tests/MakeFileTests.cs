/*
 * Runs MakeVSNetAction on single version-bearing files, each written into a fresh folder from
 * Run.Folder, and compares the rewritten text and the step log exactly. The files are C#
 * AssemblyInfo, the VB, J# and C++ attribute forms, and a resource script. The expectations fix
 * which switch maps to which attribute or resource value. Existing lines keep their trailing text,
 * absent entries are appended in each language's syntax, and an unchanged file logs only the
 * status line.
 */
using System.IO;
using System.Text;
using Xunit;

namespace VisBuildDotNET.Tests
{
	public class MakeFileTests
	{
		[Fact]
		public void SetsVersionsAndPropertiesInAnAssemblyInfoFile()
		{
			string file = Path.Combine(Run.Folder(), "AssemblyInfo.cs");
			// The input has a title, an AssemblyVersion with a trailing comment and a file
			// version, but no informational version and no company, so the step must both rewrite
			// and append.
			File.WriteAllText(file, "using System.Reflection;\n\n[assembly: AssemblyTitle(\"Old\")]\n" +
				"[assembly: AssemblyVersion(\"1.0.0.0\")] // kept\n[assembly: AssemblyFileVersion(\"1.0.0.0\")]\n");
			Assert.Equal(0, Run.Step(out string log, "MakeVSNetAction", "Filename=" + file, "VersionSel=2", "Version=2.1.0.5",
				"FileVer=1", "ProdVer=1", "AssemblyVer=1", "PropertyOn1=1", "Property1=Acme", "PropertyOn2=1", "Property2=New"));
			// Existing attributes are replaced in place and keep their trailing comment; the
			// absent informational version and company are appended after the last line with the
			// Attribute-suffixed name.
			Assert.Equal("using System.Reflection;\n\n[assembly: AssemblyTitle(\"New\")]\n" +
				"[assembly: AssemblyVersion(\"2.1.0.5\")] // kept\n[assembly: AssemblyFileVersion(\"2.1.0.5\")]\n" +
				"[assembly: AssemblyInformationalVersionAttribute(\"2.1.0.5\")]\n[assembly: AssemblyCompanyAttribute(\"Acme\")]\n",
				Encoding.UTF8.GetString(File.ReadAllBytes(file)));
			// The log names the version phase and then the property phase, a blank line, and the
			// status line.
			Assert.Equal("setting version...\nsetting properties...\n\nStatus: vbldStepStatSucceeded\n", log);
		}

		[Fact]
		public void WritesEachLanguagesAttributeSyntax()
		{
			string dir = Run.Folder();
			File.WriteAllText(Path.Combine(dir, "AssemblyInfo.vb"), "<assembly: AssemblyVersionAttribute(\"1.2.3.4\")>\n");
			File.WriteAllText(Path.Combine(dir, "AssemblyInfo.jsl"), "/** @assembly AssemblyVersion(\"1.2.3.4\") */\n");
			File.WriteAllText(Path.Combine(dir, "AssemblyInfo.cpp"), "[assembly:AssemblyVersionAttribute(\"1.2.3.4\")];\n");
			foreach (string ext in new[] { "vb", "jsl", "cpp" })
				Assert.Equal(0, Run.Step(out string log, "MakeVSNetAction", "Filename=" + dir + "/AssemblyInfo." + ext,
					"VersionSel=1", "IncrBuildNum=" + (ext == "vb" ? "1" : "0"), "AssemblyVer=1", "FileVer=1"));
			Assert.Equal("<assembly: AssemblyVersionAttribute(\"1.2.4.4\")>\n<Assembly: AssemblyFileVersionAttribute(\"1.0.0.0\")>\n",
				File.ReadAllText(Path.Combine(dir, "AssemblyInfo.vb")));
			Assert.Equal("/** @assembly AssemblyVersion(\"1.2.3.5\") */\n/** @assembly AssemblyFileVersionAttribute(\"1.0.0.0\") */\n",
				File.ReadAllText(Path.Combine(dir, "AssemblyInfo.jsl")));
			Assert.Equal("[assembly:AssemblyVersionAttribute(\"1.2.3.5\")];\n[assembly: AssemblyFileVersionAttribute(\"1.0.0.0\")];\n",
				File.ReadAllText(Path.Combine(dir, "AssemblyInfo.cpp")));
		}

		/// <summary>
		/// The resource script has comma-separated fixed versions, and a string block holding
		/// CompanyName and FileVersion but no LegalCopyright.
		/// </summary>
		const string Rc = "VS_VERSION_INFO VERSIONINFO\n FILEVERSION 1,0,0,1\n PRODUCTVERSION 1,0,0,1\nBEGIN\n" +
			"    BLOCK \"StringFileInfo\"\n    BEGIN\n        BLOCK \"040904b0\"\n        BEGIN\n" +
			"            VALUE \"CompanyName\", \"Acme\"\n            VALUE \"FileVersion\", \"1.0.0.1\"\n" +
			"        END\n    END\nEND\n";

		[Fact]
		public void SetsResourceFixedInfoWithCommasAndStringValuesAsGiven()
		{
			string file = Path.Combine(Run.Folder(), "app.rc");
			File.WriteAllText(file, Rc);
			// The file is made read-only before the step runs; the step still rewrites it, and the
			// last assertion shows the attribute is still set afterwards.
			File.SetAttributes(file, FileAttributes.ReadOnly);
			Assert.Equal(0, Run.Step(out string log, "MakeVSNetAction", "Filename=" + file, "VersionSel=2", "Version=2.0.0.7",
				"FileVer=1", "ReadOnly=1", "PropertyOn1=1", "Property1=Acme", "PropertyOn3=1", "Property3=(c) Acme"));
			// FILEVERSION keeps its commas while the string FileVersion keeps its dots, and
			// PRODUCTVERSION is untouched because ProdVer is off. The new LegalCopyright value
			// from Property3 goes just before the END of the innermost block.
			Assert.Equal(Rc.Replace("FILEVERSION 1,0,0,1", "FILEVERSION 2,0,0,7").Replace("\"1.0.0.1\"", "\"2.0.0.7\"")
				.Replace("        END\n    END", "            VALUE \"LegalCopyright\", \"(c) Acme\"\n        END\n    END"),
				File.ReadAllText(file));
			Assert.True((File.GetAttributes(file) & FileAttributes.ReadOnly) != 0);
		}

		[Fact]
		public void LeavesAFileAloneWhenNothingChanges()
		{
			string file = Path.Combine(Run.Folder(), "app.rc");
			File.WriteAllText(file, Rc);
			// Property1 already equals the file's CompanyName, so nothing changes and the log
			// lacks even the property phase message.
			Assert.Equal(0, Run.Step(out string log, "MakeVSNetAction", "Filename=" + file, "PropertyOn1=1", "Property1=Acme"));
			Assert.Equal("Status: vbldStepStatSucceeded\n", log);
			Assert.Equal(0, Run.Step(out log, "MakeVSNetAction", "Filename=" + file));
			Assert.Equal("Status: vbldStepStatSucceeded\n", log);
			Assert.Equal(Rc, File.ReadAllText(file));
		}
	}
}
