// A stand-in for the host build server's Builder and Application objects: it logs to a
// writer, keeps macros, expands %NAME% and runs programs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using VisBuildSvr.Interop;

namespace VisBuildHost
{
	public class StubBuilder : Builder, Application, IMacroTypes, IOptions
	{
		readonly TextWriter m_output;

		public StubBuilder(TextWriter output)
		{
			m_output = output;
		}

		public Dictionary<MacroTypeEnum, MacroCollection> Macros = new Dictionary<MacroTypeEnum, MacroCollection>();

		public void LogMessage(string Message, bool NewLine)
		{
			m_output.WriteLine(Message);
		}

		public void LogMessage2(string Message, LogLevelEnum LogLevel, StepStatusEnum Status, bool NewLine)
		{
			m_output.WriteLine("[" + LogLevel + ", " + Status + "] " + Message);
		}

		public bool ExpandMacros(string Name, string Value, ref string Result, bool LogErrors)
		{
			string undefined = null;
			Result = Regex.Replace(Value, "%([^%]+)%", m =>
			{
				string name = m.Groups[1].Value;
				foreach (MacroCollection macros in Macros.Values)
					if (macros.Values.TryGetValue(name, out string value))
						return value;
				string env = Environment.GetEnvironmentVariable(name);
				if (env == null && undefined == null)
					undefined = name;
				return env ?? m.Value;
			});
			if (undefined != null && LogErrors)
				LogMessage2("Macro '" + undefined + "' in property '" + Name + "' is not defined", LogLevelEnum.vbldLogLevelError, StepStatusEnum.vbldStepStatMacroError, true);
			return undefined == null;
		}

		public Application App { get { return this; } }

		/// <summary>
		/// This stub always reports Running, so a step run under it never sees a cancellation,
		/// unlike the host, whose Status reports vbBuildStatusCancelled.
		/// </summary>
		public BuildStatusEnum Status { get { return BuildStatusEnum.vbBuildStatusRunning; } }

		/// <summary>
		/// Runs the command line: its first token, quoted or not, is the program.
		/// </summary>
		public StepStatusEnum RunProgramEx(string Command, string StartIn, ref object ProcessID, OutputLocEnum OutputFrom,
			string OutputFile, bool DelOutputFile, bool Window, bool Wait, string SuccessCodes, RedirectInputEnum RedirectInput,
			string InputText, bool LogOutput, bool ReturnOutput, ref object Output)
		{
			// Window, Wait, OutputFrom, OutputFile, DelOutputFile, ReturnOutput and the input
			// options are ignored here: the program always runs with its output captured and is
			// waited for. The host runs the command as a run program step with those settings
			// would.
			Match m = Regex.Match(Command.TrimStart(), "^(\"(?<exe>[^\"]*)\"|(?<exe>\\S+))\\s*(?<args>.*)$");
			var info = new ProcessStartInfo(m.Groups["exe"].Value.Replace('\\', Path.DirectorySeparatorChar), m.Groups["args"].Value)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			if (!String.IsNullOrEmpty(StartIn))
				info.WorkingDirectory = StartIn;
			string text;
			int exitCode;
			try
			{
				using (Process process = Process.Start(info))
				{
					var error = process.StandardError.ReadToEndAsync();
					text = process.StandardOutput.ReadToEnd() + error.Result;
					process.WaitForExit();
					ProcessID = process.Id;
					exitCode = process.ExitCode;
				}
			}
			catch (Exception ex)
			{
				LogMessage2("Unable to run '" + info.FileName + "': " + ex.Message, LogLevelEnum.vbldLogLevelError, StepStatusEnum.vbldStepStatFailed, true);
				return StepStatusEnum.vbldStepStatFailed;
			}
			if (LogOutput)
				m_output.Write(text);
			Output = text;
			foreach (string code in (SuccessCodes ?? "").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
				if (code == exitCode.ToString())
					return StepStatusEnum.vbldStepStatSucceeded;
			LogMessage2("Exit code " + exitCode, LogLevelEnum.vbldLogLevelError, StepStatusEnum.vbldStepStatFailed, true);
			return StepStatusEnum.vbldStepStatFailed;
		}

		IMacroTypes Application.Macros { get { return this; } }

		public IOptions Options { get { return this; } }

		public IMacros this[MacroTypeEnum Type]
		{
			get
			{
				if (!Macros.ContainsKey(Type))
					Macros[Type] = new MacroCollection();
				return Macros[Type];
			}
		}

		// Settings named in the README.
		public string MSBuildExe()
		{
			return Environment.GetEnvironmentVariable("VBLD_MSBUILD_EXE") ?? "";
		}

		public string DevStudioNetDir()
		{
			return Environment.GetEnvironmentVariable("VBLD_DEVSTUDIO_DIR") ?? "";
		}
	}

	public class MacroCollection : IMacros
	{
		public SortedDictionary<string, string> Values = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public void Add(string Name, string Value, string Prompt, string Description, bool Encrypt)
		{
			Values[Name] = Value;
		}
	}
}
