/*
 * Unit tests of the rules behind the steps. ConfigData.ConfigMatches is checked against a
 * solution-configuration pattern and against pairs and collections of project configuration names.
 * The IncrVer string extension is checked for which number it increments.
 */
using System.Collections.Specialized;
using VisBuildDotNET;
using Xunit;

namespace VisBuildDotNET.Tests
{
	public class RulesTests
	{
		static ConfigData Config(string solutionConfig)
		{
			// Only the solution-configuration argument varies, and every other argument is fixed
			// so the cases differ in the pattern alone.
			return new ConfigData("x.sln", solutionConfig, false, 0, false, false, "", "", "", false, "",
				false, false, false, null, false, false, false, false, false, false, "", 0, false, "");
		}

		[Fact]
		public void SolutionConfigIsAWholeNameRegularExpression()
		{
			ConfigData config = Config("Rel.*");
			// The pattern must match the whole name, platform included, ignoring case, and an
			// empty pattern accepts any name.
			Assert.True(config.ConfigMatches("Release|Win32"));
			Assert.True(config.ConfigMatches("RELEASE"));
			Assert.False(config.ConfigMatches("Debug"));
			Assert.False(Config("Rel").ConfigMatches("Release"));
			Assert.False(config.ConfigMatches(""));
			Assert.True(Config("").ConfigMatches("Debug"));
		}

		[Fact]
		public void ProjectConfigMatchesSpellingsPlatformsAndSpaces()
		{
			ConfigData config = Config("");
			// "Any CPU" and "AnyCPU" are treated as equal, and a name without a platform matches
			// any platform, but two different platforms do not match.
			Assert.True(config.ConfigMatches("Debug|Any CPU", "Debug|AnyCPU"));
			Assert.True(config.ConfigMatches("Debug", "Debug|Win32"));
			Assert.False(config.ConfigMatches("Debug|x64", "Debug|Win32"));
			Assert.False(config.ConfigMatches("ReleaseStatic", "Release Static", false));
			// The third argument decides whether spaces inside names are ignored.
			Assert.True(config.ConfigMatches("ReleaseStatic", "Release Static", true));
			var names = new StringCollection { "Debug|Win32", "Release|Win32" };
			// The collection form matches when any one of its names matches.
			Assert.True(config.ConfigMatches("Release", names, false));
			Assert.False(config.ConfigMatches("Profile", names, false));
		}

		[Fact]
		public void IncrVerIncrementsTheChosenNumber()
		{
			// false bumps the fourth number and true the third, and commas are kept. A trailing
			// backslash-zero pair is dropped, and in the cases shown a non-numeric part leaves the
			// string unchanged.
			Assert.Equal("1.0.0.1", "1.0.0.0".IncrVer(false));
			Assert.Equal("1.0.1.0", "1.0.0.0".IncrVer(true));
			Assert.Equal("1,0,0,5", "1,0,0,4".IncrVer(false));
			Assert.Equal("1.0.0.5", "1.0.0.4\\0".IncrVer(false));
			Assert.Equal("1.0.0.beta", "1.0.0.beta".IncrVer(false));
			Assert.Equal("1.x.3", "1.x.3".IncrVer(true));
		}
	}
}
