using System;
using System.IO;
using System.Linq;

namespace VisBuildDotNET.Tests
{
	/// <summary>
	/// Runs a step through the start's own run path, in a folder of the test's own.
	/// </summary>
	static class Run
	{
		public static string Folder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "vbld-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		public static int Step(out string log, string action, params string[] props)
		{
			var output = new StringWriter();
			int exit = VisBuildHost.Program.Run(new[] { action }.Concat(props).ToArray(), output);
			log = output.ToString();
			return exit;
		}
	}
}
