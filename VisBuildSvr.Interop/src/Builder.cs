using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace VisBuildSvr.Interop
{
	/// <summary>
	/// Reported by Builder.Status; anything but Cancelled lets a running step go on.
	/// </summary>
	[Guid("38B85CC9-DF4F-4275-87B3-7F01E7856E81")]
	public enum BuildStatusEnum
	{
		vbBuildStatusRunning = 0,
		vbBuildStatusCancelled = 1,
	}

	[Guid("1D3975CA-4F7B-4DB4-8A1E-3E43E8E259FA")]
	public enum EncryptionLevelEnum
	{
	}

	[Guid("6C338D32-5FEB-43D9-BEBC-37386849D68F")]
	public enum BuildCompletionStatusEnum
	{
	}

	//************************************************************************
	//* Builder Interface
	//************************************************************************
	[Guid("BD852021-F33B-4BE1-9E83-C00462EC9573")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	[ComImport]
	public interface Builder
	{
		// Writes a message to the build log.
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743808)]
		void LogMessage([In] [MarshalAs(UnmanagedType.BStr)] string Message, [In] bool NewLine);

		// Writes a message to the build log with a log level and the status it reports.
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743809)]
		void LogMessage2([In] [MarshalAs(UnmanagedType.BStr)] string Message, [In] LogLevelEnum LogLevel,
			[In] StepStatusEnum Status, [In] bool NewLine);

		// Expands the macros in the value of the named property; false when a macro can't be expanded.
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743810)]
		bool ExpandMacros([In] [MarshalAs(UnmanagedType.BStr)] string Name, [In] [MarshalAs(UnmanagedType.BStr)] string Value,
			[In, Out] [MarshalAs(UnmanagedType.BStr)] ref string Result, [In] bool LogErrors);

		// Returns the Application object that runs this build.
		[DispId(1610743811)]
		Application App{[return: MarshalAs(UnmanagedType.Interface)] get;}

		// Queries the status of the running build.
		[DispId(1610743812)]
		BuildStatusEnum Status{get;}

		// Runs a command line the way a run program step does, and returns the step status that
		// its exit code gives.
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743813)]
		StepStatusEnum RunProgramEx([In] [MarshalAs(UnmanagedType.BStr)] string Command,
			[In] [MarshalAs(UnmanagedType.BStr)] string StartIn,
			[In, Out] [MarshalAs(UnmanagedType.Struct)] ref object ProcessID,
			[In] OutputLocEnum OutputFrom,
			[In] [MarshalAs(UnmanagedType.BStr)] string OutputFile,
			[In] bool DelOutputFile,
			[In] bool Window,
			[In] bool Wait,
			[In] [MarshalAs(UnmanagedType.BStr)] string SuccessCodes,
			[In] RedirectInputEnum RedirectInput,
			[In] [MarshalAs(UnmanagedType.BStr)] string InputText,
			[In] bool LogOutput,
			[In] bool ReturnOutput,
			[In, Out] [MarshalAs(UnmanagedType.Struct)] ref object Output);
	}

	//************************************************************************
	//* Application Interface
	//************************************************************************
	[Guid("5049C4FC-A174-4568-BFC9-63091432E72E")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	[ComImport]
	public interface Application
	{
		// Returns the macro collections, indexed by macro type.
		[DispId(1610743808)]
		IMacroTypes Macros{[return: MarshalAs(UnmanagedType.Interface)] get;}

		// Returns the application options.
		[DispId(1610743809)]
		IOptions Options{[return: MarshalAs(UnmanagedType.Interface)] get;}
	}

	[Guid("69D257CA-EDCC-449C-A2CD-6317B9679C44")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	[ComImport]
	public interface IMacroTypes
	{
		// Returns the macros collection of one macro type.
		[DispId(0)]
		IMacros this[[In] MacroTypeEnum Type]
		{
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}

	[Guid("9F756F25-F6DC-46B0-A6A6-F67EF107417B")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	[ComImport]
	public interface IMacros
	{
		// Adds a macro to the collection, replacing one of the same name.
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743808)]
		void Add([In] [MarshalAs(UnmanagedType.BStr)] string Name, [In] [MarshalAs(UnmanagedType.BStr)] string Value,
			[In] [MarshalAs(UnmanagedType.BStr)] string Prompt, [In] [MarshalAs(UnmanagedType.BStr)] string Description,
			[In] bool Encrypt);
	}

	[Guid("DEBC6C78-AD49-43AA-AFEE-10DBC3715F57")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	[ComImport]
	public interface IOptions
	{
		// Returns the MSBuild executable set in the options.
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743808)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string MSBuildExe();

		// Returns the Visual Studio folder set in the options.
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743809)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string DevStudioNetDir();
	}

	[Guid("5BF207A9-4985-44D9-A015-49FDB0855660")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	[ComImport]
	public interface IMacro
	{
	}

	[Guid("8CDEDEF8-5FF3-495F-A574-7AC63075E509")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	[ComImport]
	public interface IProject
	{
	}

	//************************************************************************
	//* ICustomAction Interface: implemented by a step action, called by the host
	//************************************************************************
	[Guid("255899C5-C8E0-40DF-B5E9-78BC3ED1CE50")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	[ComImport]
	public interface ICustomAction
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743808)]
		StepStatusEnum BuildStep([In] [MarshalAs(UnmanagedType.Interface)] Builder builder, [In] [MarshalAs(UnmanagedType.Interface)] IStep step);
	}

	//************************************************************************
	//* ILogger Interface and the logger classes' own interfaces
	//************************************************************************
	[Guid("CA016647-2941-4C1C-B535-843558D38506")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	[ComImport]
	public interface ILogger
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743808)]
		void Initialize([In] [MarshalAs(UnmanagedType.Interface)] Builder Builder, [In] [MarshalAs(UnmanagedType.Interface)] Application appobj);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743809)]
		void Dispose();
	}

	/// <summary>
	/// A coclass interface shares the GUID of its default interface.
	/// </summary>
	[Guid("CA016647-2941-4C1C-B535-843558D38506")]
	[CoClass(typeof(TextLoggerClass))]
	[ComImport]
	public interface TextLogger : ILogger
	{
	}

	[Guid("CA016647-2941-4C1C-B535-843558D38506")]
	[CoClass(typeof(XMLLoggerClass))]
	[ComImport]
	public interface XMLLogger : ILogger
	{
	}
}
