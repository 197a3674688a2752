// A stand-in for the host build server, which can't be had here: it creates one step action
// from VisBuildDotNET.dll, hands it a builder and a step as COM objects and prints what it logs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using VisBuildSvr.Interop;

namespace VisBuildHost
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			return Run(args, Console.Out);
		}

		/// <summary>
		/// Runs ACTION with the step properties given as Name=Value arguments or as @file (one
		/// Name=Value a line); 0 only when the step succeeds.
		/// </summary>
		public static int Run(string[] args, TextWriter output)
		{
			if (args.Length == 0)
			{
				output.WriteLine("usage: VisBuildHost ACTION [Name=Value | @file]...");
				return 2;
			}
			var props = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string arg in args.Skip(1))
				foreach (string line in arg.StartsWith("@") ? File.ReadAllLines(arg.Substring(1)) : new[] { arg })
				{
					int eq = line.IndexOf('=');
					if (eq > 0)
						props[line.Substring(0, eq).Trim()] = line.Substring(eq + 1);
				}

			Type type = typeof(VisBuildDotNET.GetProjVerAction).Assembly.GetType("VisBuildDotNET." + args[0], true);
			var action = (ICustomAction)Activator.CreateInstance(type);
			var builder = new StubBuilder(output);
			StepStatusEnum status = action.BuildStep((Builder)AsCom(builder), (IStep)AsCom(new StubStep(props)));

			output.WriteLine("Status: " + status);
			foreach (var macros in builder.Macros)
				foreach (var macro in macros.Value.Values)
					output.WriteLine("Macro " + macros.Key + " " + macro.Key + "=" + macro.Value);
			return status == StepStatusEnum.vbldStepStatSucceeded ? 0 : 1;
		}

		[ComImport, Guid("C6F5A3A0-77A4-4E54-AC85-F0ED69F11E86")]
		class ComObject { }

		// Wraps a managed object as the host's COM objects are: calls go through COM, and
		// Marshal.ReleaseComObject works on the result.
		static object AsCom(object managed)
		{
			return Marshal.GetTypedObjectForIUnknown(Marshal.GetIUnknownForObject(managed), typeof(ComObject));
		}
	}
}
