/*
 * Runs MakeVSNetAction on a two-project solution, with a shell script standing in for the compiler
 * so that its command lines can be read back. Solution writes the .sln and two SDK projects.
 * Compiler writes a script that appends its arguments to a shared calls file. Calls reads that
 * file and deletes it, so each assertion sees only the invocations made since the previous read.
 * Between them the tests cover argument shapes per compiler, configuration filtering, version
 * bumps after a build, and how the step fails.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace VisBuildDotNET.Tests
{
	public class MakeSolutionTests
	{
		/// <summary>
		/// The GUIDs link each project entry to its lines in the ProjectConfigurationPlatforms
		/// section, which is how a configuration selects projects.
		/// </summary>
		const string Guid1 = "6F1A2B3C-1111-2222-3333-444455556666", Guid2 = "7A1A2B3C-1111-2222-3333-444455556666";

		// A solution of App\App.csproj (built in both configurations) and Lib\Lib.csproj (built in Debug only).
		static string Solution(string dir)
		{
			foreach (string name in new[] { "App", "Lib" })
			{
				Directory.CreateDirectory(Path.Combine(dir, name));
				File.WriteAllText(Path.Combine(dir, name, name + ".csproj"), "<Project Sdk=\"Microsoft.NET.Sdk\"><PropertyGroup>" +
					"<OutputType>Exe</OutputType><TargetFramework>net48</TargetFramework><FileVersion>1.0.0.0</FileVersion></PropertyGroup></Project>");
			}
			string sln = Path.Combine(dir, "S.sln");
			// Lib's Release line carries only ActiveCfg and no Build.0, and that is what leaves
			// Lib out of a Release build.
			File.WriteAllText(sln, "Microsoft Visual Studio Solution File, Format Version 12.00\n# Visual Studio Version 17\n" +
				"Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"App\", \"App\\App.csproj\", \"{" + Guid1 + "}\"\nEndProject\n" +
				"Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"Lib\", \"Lib\\Lib.csproj\", \"{" + Guid2 + "}\"\nEndProject\n" +
				"Global\n\tGlobalSection(SolutionConfigurationPlatforms) = preSolution\n" +
				"\t\tDebug|Any CPU = Debug|Any CPU\n\t\tRelease|Any CPU = Release|Any CPU\n\tEndGlobalSection\n" +
				"\tGlobalSection(ProjectConfigurationPlatforms) = postSolution\n" +
				"\t\t{" + Guid1 + "}.Debug|Any CPU.Build.0 = Debug|Any CPU\n\t\t{" + Guid1 + "}.Release|Any CPU.Build.0 = Release|Any CPU\n" +
				"\t\t{" + Guid2 + "}.Debug|Any CPU.Build.0 = Debug|Any CPU\n\t\t{" + Guid2 + "}.Release|Any CPU.ActiveCfg = Release|Any CPU\n" +
				"\tEndGlobalSection\nEndGlobal\n");
			return sln;
		}

		// A compiler of the test's own: it records its command line, runs BODY and is found at the returned Location.
		static string Compiler(string dir, string name, string body = "")
		{
			string path = Path.Combine(dir, name);
			// Each invocation adds one line of its arguments to the calls file before running
			// BODY. echo "$@" joins the arguments with spaces, so any quoting the step adds is not
			// visible in the file.
			File.WriteAllText(path, "#!/bin/sh\necho \"$@\" >> " + dir + "/calls\n" + body + "\n");
			Process.Start("chmod", "+x " + path).WaitForExit();
			// The Location value joins folder and name with a backslash, a Windows-style path,
			// while the script itself lives on a Unix-like file system.
			return "Location=" + dir + "\\" + name;
		}

		static string[] Calls(string dir)
		{
			string calls = Path.Combine(dir, "calls");
			// A missing calls file means no compiler ran and yields an empty array; deleting it
			// afterwards resets the record for the next read.
			string[] lines = File.Exists(calls) ? File.ReadAllLines(calls) : new string[0];
			File.Delete(calls);
			return lines;
		}

		[Fact]
		public void BuildsThenIncrementsTheVersionsOfChangedTargetsAndBuildsAgain()
		{
			string dir = Run.Folder();
			string sln = Solution(dir);
			// The script creates App.exe under App's Debug output, so after the build only App has
			// a target on disk.
			string location = Compiler(dir, "msbuild", "mkdir -p " + dir + "/App/bin/Debug/net48 && touch " + dir + "/App/bin/Debug/net48/App.exe");
			Assert.Equal(0, Run.Step(out string log, "MakeVSNetAction", "Filename=" + sln, "Config=Debug|Any CPU", location,
				"VersionSel=1", "FileVer=1"));
			// Configuration and Platform are split out of "Debug|Any CPU", and /maxcpucount
			// appears with no count because MaxCPU is not given.
			string build = sln + " /p:Configuration=Debug /p:Platform=Any CPU /maxcpucount";
			// Two identical calls show a build, a version increment, and then a second build.
			Assert.Equal(new[] { build, build }, Calls(dir));
			Assert.Contains("Post-processing...", log);
			Assert.Contains("<FileVersion>1.0.0.1</FileVersion>", File.ReadAllText(Path.Combine(dir, "App", "App.csproj")));
			Assert.Contains("<FileVersion>1.0.0.0</FileVersion>", File.ReadAllText(Path.Combine(dir, "Lib", "Lib.csproj")));
		}

		[Fact]
		public void LoadsOnlyTheProjectsASolutionConfigurationBuilds()
		{
			string dir = Run.Folder();
			string sln = Solution(dir);
			Assert.Equal(0, Run.Step(out string log, "MakeVSNetAction", "Filename=" + sln, "Config=Rel.*", Compiler(dir, "msbuild"),
				"VersionSel=2", "Version=3.0.0.0", "FileVer=1"));
			Assert.Equal(new[] { sln + " /p:Configuration=Release /p:Platform=Any CPU /maxcpucount" }, Calls(dir));
			Assert.Contains("<FileVersion>3.0.0.0</FileVersion>", File.ReadAllText(Path.Combine(dir, "App", "App.csproj")));
			Assert.Contains("<FileVersion>1.0.0.0</FileVersion>", File.ReadAllText(Path.Combine(dir, "Lib", "Lib.csproj")));
		}

		[Fact]
		public void CompilerCommandLinesFollowBuildTypeLogLevelAndCompiler()
		{
			string dir = Run.Folder();
			string sln = Solution(dir);
			string msbuild = Compiler(dir, "msbuild"), devenv = Compiler(dir, "devenv.com"), vcbuild = Compiler(dir, "vcbuild");
			// Force=1 maps to /t:rebuild, LogLevel=1 to /v:quiet and MaxCPU=2 to /maxcpucount:2.
			// ShowCmd writes the command to the log, where the space-containing platform argument
			// is quoted.
			Run.Step(out string log, "MakeVSNetAction", "Filename=" + sln, "Config=Debug.*", msbuild, "Force=1", "LogLevel=1", "MaxCPU=2", "ShowCmd=1");
			Assert.Contains("Command: " + dir + "\\msbuild " + sln + " /t:rebuild /p:Configuration=Debug \"/p:Platform=Any CPU\" /v:quiet /maxcpucount:2", log);
			Run.Step(out log, "MakeVSNetAction", "Filename=" + sln, "Config=Debug.*", msbuild, "Force=2", "LogLevel=5", "Options=-restore");
			Run.Step(out log, "MakeVSNetAction", "Filename=" + sln, "Config=Debug.*", msbuild, "Force=3", "LogLevel=4");
			// Force=2 gives clean and Force=3 publish, LogLevel=5 gives diagnostic and 4 detailed,
			// and Options is appended last.
			Assert.Equal(new[] { sln + " /t:rebuild /p:Configuration=Debug /p:Platform=Any CPU /v:quiet /maxcpucount:2",
				sln + " /t:clean /p:Configuration=Debug /p:Platform=Any CPU /v:diagnostic /maxcpucount -restore",
				sln + " /t:publish /p:Configuration=Debug /p:Platform=Any CPU /v:detailed /maxcpucount" }, Calls(dir));

			string app = Path.Combine(dir, "App", "App.csproj");
			Run.Step(out log, "MakeVSNetAction", "Filename=" + sln, "Config=Debug.*", devenv);
			Run.Step(out log, "MakeVSNetAction", "Filename=" + app, "Config=Release.*", devenv, "Force=2", "ProjFlag=1");
			Run.Step(out log, "MakeVSNetAction", "Filename=" + sln, devenv, "Force=4");
			Run.Step(out log, "MakeVSNetAction", "Filename=" + sln, "Config=Debug.*", vcbuild, "Force=1");
			// devenv takes the configuration as one argument after the action. A project file gets
			// its own spelling "AnyCPU" plus /project and its path when ProjFlag is set, Force=4
			// is /upgrade with no configuration, and vcbuild mirrors devenv.
			Assert.Equal(new[] { sln + " /build Debug|Any CPU", app + " /clean Release|AnyCPU /project " + app,
				sln + " /upgrade", sln + " /rebuild Debug|Any CPU" }, Calls(dir));
		}

		[Fact]
		public void AFailedBuildFailsTheStepAndPostProcessesOnlyWhenAsked()
		{
			string dir = Run.Folder();
			string sln = Solution(dir);
			// The script fails with exit status 3 and produces no output.
			string location = Compiler(dir, "msbuild", "exit 3");
			Assert.Equal(1, Run.Step(out string log, "MakeVSNetAction", "Filename=" + sln, "Config=Debug.*", location, "VersionSel=1", "FileVer=1"));
			Assert.DoesNotContain("Post-processing...", log);
			// PostProcess=1 runs post-processing even after the failed build, but the step still
			// reports failure.
			Assert.Equal(1, Run.Step(out log, "MakeVSNetAction", "Filename=" + sln, "Config=Debug.*", location, "VersionSel=1", "FileVer=1", "PostProcess=1"));
			Assert.Contains("Post-processing...", log);
			Assert.Contains("Status: vbldStepStatFailed", log);
		}

		[Fact]
		public void DevenvFailuresInItsSummaryFailTheStepOnlyWhenOutputIsParsed()
		{
			string dir = Run.Folder();
			string sln = Solution(dir);
			// The script exits 0 but prints a summary that reports one failed project.
			string devenv = Compiler(dir, "devenv.com", "echo '========== Build: 0 succeeded, 1 failed, 0 skipped =========='");
			Assert.Equal(1, Run.Step(out string log, "MakeVSNetAction", "Filename=" + sln, "Config=Debug.*", devenv, "ParseOutput=1"));
			// Without ParseOutput only the exit status counts, so the same summary lets the step
			// succeed.
			Assert.Equal(0, Run.Step(out log, "MakeVSNetAction", "Filename=" + sln, "Config=Debug.*", devenv));
		}

		[Fact]
		public void FailsOnUnmatchedConfigsUnknownOrMissingFilesAndNoCompiler()
		{
			string dir = Run.Folder();
			string sln = Solution(dir);
			// An unmatched configuration is reported with a solution-specific message, while the
			// project case on the next call uses a shorter one.
			Assert.Equal(1, Run.Step(out string log, "MakeVSNetAction", "Filename=" + sln, "Config=Profile"));
			Assert.Contains("Solution configuration 'Profile' not found.", log);
			Assert.Equal(1, Run.Step(out log, "MakeVSNetAction", "Filename=" + dir + "/App/App.csproj", "Config=Profile"));
			Assert.Contains("Configuration 'Profile' not found.", log);
			File.WriteAllText(Path.Combine(dir, "notes.xml"), "<notes/>");
			Assert.Equal(1, Run.Step(out log, "MakeVSNetAction", "Filename=" + dir + "/notes.xml"));
			Assert.Contains("Unsupported project type", log);
			// The message for a missing file repeats the path exactly as it was given.
			Assert.Equal(1, Run.Step(out log, "MakeVSNetAction", "Filename=" + dir + "/none.sln"));
			Assert.Contains("Project/solution file " + dir + "/none.sln does not exist", log);
			// A bare compiler name that cannot be resolved fails the step with a locate error.
			Assert.Equal(1, Run.Step(out log, "MakeVSNetAction", "Filename=" + sln, "Location=vcbuild"));
			Assert.Contains("Unable to locate VS.NET command-line compiler.", log);
		}
	}
}
