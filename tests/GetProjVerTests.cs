/*
 * Runs GetProjVerAction through Run.Step and checks two things. Versions from an SDK-style project
 * and from an AssemblyInfo.cs land in three global macros. A missing file, an unrecognized
 * extension and an undefined macro each give exit code 1.
 */
using System.IO;
using Xunit;

namespace VisBuildDotNET.Tests
{
	public class GetProjVerTests
	{
		[Fact]
		public void ReadsVersionsOfAProjectAndASourceFileIntoMacros()
		{
			string dir = Run.Folder();
			string proj = Path.Combine(dir, "App.csproj");
			File.WriteAllText(proj, "<Project Sdk=\"Microsoft.NET.Sdk\"><PropertyGroup><Version>3.1.0</Version>" +
				"<FileVersion>3.1.0.7</FileVersion><AssemblyVersion>3.0.0.0</AssemblyVersion></PropertyGroup></Project>");
			Assert.Equal(0, Run.Step(out string log, "GetProjVerAction", "Filename=" + proj));
			Assert.Contains("File version = 3.1.0.7", log);
			Assert.Contains("Macro vbldMacroGlobal VSNET_PROJ_VER=3.1.0.7", log);
			Assert.Contains("Macro vbldMacroGlobal VSNET_PROD_VER=3.1.0", log);
			Assert.Contains("Macro vbldMacroGlobal VSNET_ASSEM_VER=3.0.0.0", log);

			string info = Path.Combine(dir, "AssemblyInfo.cs");
			File.WriteAllText(info, "[assembly: AssemblyFileVersion(\"1.2.3.4\")]\n" +
				"[assembly: System.Reflection.AssemblyInformationalVersionAttribute(\"1.2\")]\n[assembly: AssemblyVersion(\"1.0.0.0\")]\n");
			Assert.Equal(0, Run.Step(out log, "GetProjVerAction", "Filename=" + info));
			Assert.Contains("Macro vbldMacroGlobal VSNET_PROJ_VER=1.2.3.4", log);
			Assert.Contains("Macro vbldMacroGlobal VSNET_PROD_VER=1.2", log);
			Assert.Contains("Macro vbldMacroGlobal VSNET_ASSEM_VER=1.0.0.0", log);
		}

		[Fact]
		public void FailsOnAMissingFileAnUnknownTypeAndAnUndefinedMacro()
		{
			string dir = Run.Folder();
			Assert.Equal(1, Run.Step(out string log, "GetProjVerAction", "Filename=" + dir + "/none.csproj"));
			Assert.Contains("Project file " + dir + "/none.csproj does not exist", log);
			Assert.Contains("Status: vbldStepStatFailed", log);

			File.WriteAllText(Path.Combine(dir, "notes.txt"), "1.0");
			Assert.Equal(1, Run.Step(out log, "GetProjVerAction", "Filename=" + dir + "/notes.txt"));
			Assert.Contains("Unrecognized file type", log);

			// The stub host looks up macros and then environment variables, so this holds only
			// while VBLD_UNDEFINED is unset in the environment.
			Assert.Equal(1, Run.Step(out log, "GetProjVerAction", "Filename=%VBLD_UNDEFINED%/App.csproj"));
			Assert.Contains("VBLD_UNDEFINED", log);
			Assert.Contains("Status: vbldStepStatMacroError", log);
		}
	}
}
