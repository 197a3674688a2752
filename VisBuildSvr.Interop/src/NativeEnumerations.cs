/*
 * Enumerations carrying fixed integer values, each tagged with a Guid for COM identification;
 * unlisted members count up by one from the previous value.
 */
using System;
using System.Runtime.InteropServices;
namespace VisBuildSvr.Interop
{
	[Guid("67FD6C6C-2FC9-4D21-A633-17DFE72F7AB1")]
	public enum ScriptTypeEnum
	{
		/// <summary>
		/// Starting at -1 makes vbldScriptTemporary 0 and vbldScriptCount 4, the number of real
		/// script types.
		/// </summary>
		vbldScriptAll = -1,
		vbldScriptTemporary,
		vbldScriptProject,
		vbldScriptGlobal,
		vbldScriptSystem,
		vbldScriptCount
	}

	[Guid("0737ECCE-4F91-4B45-9811-31496D1A0959")]
	public enum StepStatusEnum
	{
		/// <summary>
		/// Starting at -1 puts vbldStepStatSucceeded at 0 and vbldStepStatCount at 8, one past
		/// vbldStepStatTerminated.
		/// </summary>
		vbldStepStatNone = -1,
		vbldStepStatSucceeded,
		vbldStepStatFailed,
		vbldStepStatAborted,
		vbldStepStatSkipped,
		vbldStepStatInProgress,
		vbldStepStatMacroError,
		vbldStepStatPartial,
		vbldStepStatTerminated,
		vbldStepStatCount
	}

	[Guid("96D78415-29AB-4075-A5AB-2C56106765B9")]
	public enum StepTypeEnum
	{
		vbldStepMain,
		vbldStepSubroutine,
		vbldStepFailure,
		vbldStepGlobalSubroutine,
		vbldStepCount
	}

	[Guid("7EEE2961-3475-4D64-9C9F-9AFC0C18135B")]
	public enum UndefMacroTreatmentEnum
	{
		vbldUndefPrompt,
		vbldUndefEmpty,
		vbldUndefError,
		vbldUndefLeave
	}
}
