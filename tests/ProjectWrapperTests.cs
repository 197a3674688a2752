/*
 * Checks how each project format is read and rewritten without a compiler (NoBuild=1). The formats
 * are MSBuild projects with conditioned groups, SDK projects, .vcproj with property sheets and
 * linker tools, the older Settings/Config XML form, a text .vdproj, and a .dwproj. Each test
 * writes a project into a fresh folder and runs MakeVSNetAction, sometimes followed by
 * GetProjVerAction. It then checks the project text, the log, and the read-only attribute of
 * targets. ReadOnlyTarget plants an empty read-only file where a build output is expected, so that
 * Attr=1 can be seen clearing it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace VisBuildDotNET.Tests
{
	public class ProjectWrapperTests
	{
		static string ReadOnlyTarget(string dir, string path)
		{
			string file = Path.Combine(dir, path);
			// Target paths are nested, so the parent folders are created before the file is
			// written.
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, "");
			File.SetAttributes(file, FileAttributes.ReadOnly);
			return file;
		}

		static bool IsReadOnly(string file)
		{
			return (File.GetAttributes(file) & FileAttributes.ReadOnly) != 0;
		}

		[Fact]
		public void MSBuildProjectRewritesTheOutputPathOfTheMatchingConfiguration()
		{
			string dir = Run.Folder();
			string proj = Path.Combine(dir, "Lib.csproj");
			// Each configuration has its own OutputPath in a Condition group, and the version file
			// is found through the Compile item.
			File.WriteAllText(proj, "<Project ToolsVersion=\"15.0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">\n" +
				"<PropertyGroup><AssemblyName>Lib</AssemblyName></PropertyGroup>\n" +
				"<PropertyGroup Condition=\" '$(Configuration)|$(Platform)' == 'Debug|AnyCPU' \"><OutputPath>bin\\Debug\\</OutputPath></PropertyGroup>\n" +
				"<PropertyGroup Condition=\" '$(Configuration)|$(Platform)' == 'Release|AnyCPU' \"><OutputPath>bin\\Release\\</OutputPath></PropertyGroup>\n" +
				"<ItemGroup><Compile Include=\"Properties\\AssemblyInfo.cs\" /></ItemGroup></Project>");
			Directory.CreateDirectory(Path.Combine(dir, "Properties"));
			File.WriteAllText(Path.Combine(dir, "Properties", "AssemblyInfo.cs"), "[assembly: AssemblyFileVersion(\"4.0.1.0\")]\n");
			// The planted target sits under the new TargDir, not under bin, so clearing its
			// attribute shows the step uses the rewritten output path.
			string target = ReadOnlyTarget(dir, "out/rel/Lib.dll");
			Assert.Equal(0, Run.Step(out string log, "MakeVSNetAction", "Filename=" + proj, "Config=Release.*", "NoBuild=1",
				"TargDir=out\\rel\\", "Attr=1", "VersionSel=1", "FileVer=1"));
			// Only the Release group is updated and the Debug name never appears in the log, so
			// its OutputPath keeps bin\Debug\.
			Assert.Contains("Updating output directory for Release|AnyCPU configuration...", log);
			Assert.DoesNotContain("Debug|AnyCPU", log);
			Assert.Contains("<OutputPath>out\\rel\\</OutputPath>", File.ReadAllText(proj));
			Assert.Contains("<OutputPath>bin\\Debug\\</OutputPath>", File.ReadAllText(proj));
			Assert.False(IsReadOnly(target));
			Assert.Equal(0, Run.Step(out log, "GetProjVerAction", "Filename=" + proj));
			Assert.Contains("File version = 4.0.1.1", log);
		}

		[Fact]
		public void SdkProjectWritesOnlyThePropertiesSwitchedOn()
		{
			string proj = Path.Combine(Run.Folder(), "W.csproj");
			File.WriteAllText(proj, "<Project Sdk=\"Microsoft.NET.Sdk\">\n  <PropertyGroup>\n    <TargetFramework>net8.0</TargetFramework>\n" +
				"    <Product>Widget</Product>\n    <Company>Old</Company>\n  </PropertyGroup>\n</Project>");
			// Only the company is switched on, so Product and the rest of the file must come back
			// unchanged.
			Assert.Equal(0, Run.Step(out string log, "MakeVSNetAction", "Filename=" + proj, "NoBuild=1", "PropertyOn1=1", "Property1=Acme"));
			Assert.Equal("<Project Sdk=\"Microsoft.NET.Sdk\">\n  <PropertyGroup>\n    <TargetFramework>net8.0</TargetFramework>\n" +
				"    <Product>Widget</Product>\n    <Company>Acme</Company>\n  </PropertyGroup>\n</Project>", File.ReadAllText(proj).Replace("\r", ""));
		}

		[Fact]
		public async Task SdkProjectExpandsASelfReferencingMacroAndRewritesTheOutputPathOfTheMatchingConfiguration()
		{
			string dir = Run.Folder();
			string proj = Path.Combine(dir, "W.csproj");
			// The Debug group uses an unquoted condition form, and the Release OutputPath is a
			// macro naming an environment variable.
			File.WriteAllText(proj, "<Project Sdk=\"Microsoft.NET.Sdk\"><PropertyGroup><TargetFramework>net8.0</TargetFramework></PropertyGroup>\n" +
				"<PropertyGroup Condition=\"$(Configuration)==Debug\"><Optimize>false</Optimize></PropertyGroup>\n" +
				"<PropertyGroup Condition=\" '$(Configuration)|$(Platform)' == 'Release|AnyCPU' \"><OutputPath>$(VBLD_SELF)</OutputPath></PropertyGroup></Project>");
			// The variable's value contains its own reference; going by the target path, it is
			// expanded once, giving a literal "$(VBLD_SELF)x".
			Environment.SetEnvironmentVariable("VBLD_SELF", "$(VBLD_SELF)x");
			// The target path is the expanded OutputPath plus the TargetFramework folder and the
			// project name.
			string target = ReadOnlyTarget(dir, "$(VBLD_SELF)x/net8.0/W.dll");
			// The step runs on a task so that the 30-second delay can catch an expansion that
			// never ends, and a hang then fails the test instead of stalling it.
			var run = Task.Run(() => Run.Step(out string _, "MakeVSNetAction", "Filename=" + proj, "Config=Release.*", "NoBuild=1", "Attr=1"));
			Assert.Same(run, await Task.WhenAny(run, Task.Delay(30000)));
			Assert.Equal(0, await run);
			Assert.False(IsReadOnly(target));
			Assert.Equal(0, Run.Step(out string log, "MakeVSNetAction", "Filename=" + proj, "Config=Release.*", "NoBuild=1", "TargDir=out\\"));
			Assert.Contains("Updating output directory for Release|AnyCPU configuration...", log);
			Assert.Contains("<OutputPath>out\\</OutputPath>", File.ReadAllText(proj));
		}

		[Fact]
		public void VCProjectSetsTheOutputDirectoryOfAConfigurationThatInheritsIt()
		{
			string dir = Run.Folder();
			string proj = Path.Combine(dir, "Tool.vcproj");
			File.WriteAllText(proj, "<VisualStudioProject ProjectType=\"Visual C++\" Version=\"8.00\" Name=\"Tool\"><Configurations>\n" +
				"<Configuration Name=\"Release|Win32\" InheritedPropertySheets=\"Out.vsprops\" ConfigurationType=\"1\"/></Configurations><Files/></VisualStudioProject>");
			File.WriteAllText(Path.Combine(dir, "Out.vsprops"), "<VisualStudioPropertySheet Name=\"OutDir\" OutputDirectory=\"bin\"/>");
			Assert.Equal(0, Run.Step(out string log, "MakeVSNetAction", "Filename=" + proj, "Config=Release.*", "NoBuild=1", "TargDir=out"));
			// TargDir is written as an attribute on the configuration itself.
			Assert.Contains("OutputDirectory=\"out\"", File.ReadAllText(proj));
		}

		[Fact]
		public void VCProjectSetsLinkerBaseAddressesAndFindsTargetsAndResources()
		{
			string dir = Run.Folder();
			string proj = Path.Combine(dir, "Tool.vcproj");
			// Debug's linker tool has no BaseAddress and builds its output from macros, while
			// Release already has one; Tool.rc in the Resources filter is where the version is
			// read.
			File.WriteAllText(proj, "<VisualStudioProject ProjectType=\"Visual C++\" Version=\"8.00\" Name=\"Tool\"><Configurations>\n" +
				"<Configuration Name=\"Debug|Win32\" OutputDirectory=\"Debug\" ConfigurationType=\"2\"><Tool Name=\"VCLinkerTool\" OutputFile=\"$(OutDir)\\$(ProjectName).dll\"/></Configuration>\n" +
				"<Configuration Name=\"Release|Win32\" OutputDirectory=\"Release\" ConfigurationType=\"2\"><Tool Name=\"VCLinkerTool\" BaseAddress=\"0x10000000\"/></Configuration>\n" +
				"</Configurations><Files><Filter Name=\"Resources\"><File RelativePath=\"Tool.rc\"/></Filter></Files></VisualStudioProject>");
			File.WriteAllText(Path.Combine(dir, "Tool.rc"), "VS_VERSION_INFO VERSIONINFO\n FILEVERSION 5,0,0,1\nBEGIN\nEND\n");
			string debug = ReadOnlyTarget(dir, "Debug/Tool.dll"), release = ReadOnlyTarget(dir, "Release/Tool.dll");
			// The pipe is escaped because the configuration is a regular expression, in which a
			// bare | would be alternation.
			Assert.Equal(0, Run.Step(out string log, "MakeVSNetAction", "Filename=" + proj, "Config=Debug\\|Win32", "NoBuild=1",
				"Attr=1", "BaseSel=1"));
			// The generated Debug address must start with a hex digit from 1 to 6 and end in four
			// zeros, while Release keeps 0x10000000.
			Assert.Matches("BaseAddress=\"0x[1-6][0-9a-f]{3}0000\"[\\s\\S]*BaseAddress=\"0x10000000\"", File.ReadAllText(proj));
			Assert.False(IsReadOnly(debug));
			// Only the matched configuration's target is unlocked.
			Assert.True(IsReadOnly(release));
			Assert.Equal(0, Run.Step(out log, "MakeVSNetAction", "Filename=" + proj, "Config=Release.*", "NoBuild=1",
				"Attr=1", "BaseSel=2", "BaseAddr=6000"));
			// BaseAddr=6000 becomes 0x60000000 with four zeros appended, and after this run both
			// BaseAddress attributes read that value.
			Assert.Matches("BaseAddress=\"0x60000000\"[\\s\\S]*BaseAddress=\"0x60000000\"", File.ReadAllText(proj));
			Assert.False(IsReadOnly(release));
			Assert.Equal(0, Run.Step(out log, "GetProjVerAction", "Filename=" + proj));
			// The version comes from the resource file listed in the project: 5.0.0.1.
			Assert.Contains("File version = 5.0.0.1", log);
		}

		[Fact]
		public void OldVSNetProjectReadsSettingsConfigsAndSetsBaseAddress()
		{
			string dir = Run.Folder();
			string proj = Path.Combine(dir, "Old.csproj");
			// This older form holds its settings in attributes, with per-configuration OutputPath
			// and BaseAddress values written in decimal.
			File.WriteAllText(proj, "<VisualStudioProject><CSHARP ProductVersion=\"7.10.3077\"><Build><Settings AssemblyName=\"Old\" OutputType=\"Exe\">" +
				"<Config Name=\"Debug\" OutputPath=\"bin\\Debug\\\" BaseAddress=\"285212672\"/><Config Name=\"Release\" OutputPath=\"bin\\Release\\\" BaseAddress=\"268435456\"/>" +
				"</Settings></Build><Files><Include><File RelPath=\"AssemblyInfo.cs\"/></Include></Files></CSHARP></VisualStudioProject>");
			File.WriteAllText(Path.Combine(dir, "AssemblyInfo.cs"), "[assembly: AssemblyVersion(\"2.0.0.0\")]\n");
			// The target follows from Debug's OutputPath, the AssemblyName and the Exe output
			// type.
			string target = ReadOnlyTarget(dir, "bin/Debug/Old.exe");
			Assert.Equal(0, Run.Step(out string log, "MakeVSNetAction", "Filename=" + proj, "Config=Debug", "NoBuild=1", "Attr=1", "BaseSel=1"));
			Assert.Contains("setting base address...", log);
			Assert.DoesNotContain("285212672", File.ReadAllText(proj));
			// Only Debug's address is replaced; Release's value is kept as it was.
			Assert.Contains("BaseAddress=\"268435456\"", File.ReadAllText(proj));
			Assert.False(IsReadOnly(target));
			Assert.Equal(0, Run.Step(out log, "GetProjVerAction", "Filename=" + proj));
			Assert.Contains("Assembly version = 2.0.0.0", log);
		}

		[Fact]
		public void SetupProjectSetsAndIncrementsItsProductVersion()
		{
			string proj = Path.Combine(Run.Folder(), "Setup.vdproj");
			// The product version has three parts and a "8:" prefix that the rewrite must keep.
			File.WriteAllText(proj, "\"DeployProject\"\n{\n\"VSVersion\" = \"3:800\"\n    \"Product\"\n    {\n    \"ProductVersion\" = \"8:1.0.3\"\n    }\n}\n");
			Assert.Equal(0, Run.Step(out string log, "MakeVSNetAction", "Filename=" + proj, "Config=Release", "NoBuild=1",
				"VersionSel=2", "Version=2.3.4.5", "ProdVer=1"));
			Assert.Contains("\"ProductVersion\" = \"8:2.3.4\"", File.ReadAllText(proj));
			Assert.Equal(0, Run.Step(out log, "MakeVSNetAction", "Filename=" + proj, "Config=Release", "NoBuild=1", "VersionSel=1", "ProdVer=1"));
			Assert.Equal(0, Run.Step(out log, "GetProjVerAction", "Filename=" + proj));
			// The increment bumps the third part: 2.3.4 becomes 2.3.5.
			Assert.Contains("Product version = 2.3.5", log);
		}

		[Fact]
		public void ServiceProjectReadsItsConfigurations()
		{
			string proj = Path.Combine(Run.Folder(), "Cube.dwproj");
			// Configurations are child elements, and Development has no Platform at all.
			File.WriteAllText(proj, "<Project><Configurations><Configuration><Name>Development</Name></Configuration>" +
				"<Configuration><Name>Production</Name><Platform>x64</Platform></Configuration></Configurations></Project>");
			Assert.Equal(0, Run.Step(out string log, "MakeVSNetAction", "Filename=" + proj, "Config=Production\\|x64", "NoBuild=1"));
			// The name alone does not select Production|x64, so the step fails with the project
			// form of the message.
			Assert.Equal(1, Run.Step(out log, "MakeVSNetAction", "Filename=" + proj, "Config=Production", "NoBuild=1"));
			Assert.Contains("Configuration 'Production' not found.", log);
		}
	}
}
