/*
 * Connects the host's COM events to .NET delegates. ApplicationEvents and BuilderEvents are the
 * source interfaces the host calls. Each _Event interface offers add_ and remove_ pairs, and its
 * ComEventInterface attribute names the provider class that implements them. A provider advises a
 * sink on the host's connection point and lists one sink helper, with its cookie, for each advised
 * sink in m_aEventSinkHelpers beside m_ConnectionPoint. Finalize has the same form in both
 * providers and undoes all of this under the provider's lock.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace VisBuildSvr.Interop
{
	//************************************************************************
	//* Source interfaces: the IIDs are the ones the providers' Init() asks the
	//* connection point container for.
	//************************************************************************
	[Guid("52DE6381-B5A2-432E-8828-FFDE06D59B1F")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	[ComImport]
	public interface ApplicationEvents
	{
		/// <summary>
		/// The host selects a handler by DispId, not by name or position, so these numbers must
		/// match the ids the host invokes.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		void ProjectModified();

		/// <summary>
		/// UseDefaultValue and ReturnValue are in/out, and a handler answers by assigning them: the
		/// first test sends true and "" and gets false and "value!" back.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		void PromptMacroValue([In] [MarshalAs(UnmanagedType.BStr)] string PromptText, [In, Out] ref bool UseDefaultValue,
			[In, Out] [MarshalAs(UnmanagedType.BStr)] ref string ReturnValue);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		void MacroModified([In] [MarshalAs(UnmanagedType.Interface)] IMacro pMacro, [In] ModificationTypeEnum ModificationType);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		void ProjectSaved();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(5)]
		void GlobalSubroutineStepsLoaded();

		/// <summary>
		/// Whatever a handler leaves in PromptText goes back to the host, as the first test checks
		/// with "secret".
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(6)]
		void PromptPassword([In, Out] [MarshalAs(UnmanagedType.BStr)] ref string PromptText);
	}

	/// <summary>
	/// The provider asks FindConnectionPoint for this Guid, as the first test checks, so it must
	/// equal the IID of the host's builder source interface.
	/// </summary>
	[Guid("D0A204F9-6DDD-4F18-8497-3611610C9FDC")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	[ComImport]
	public interface BuilderEvents
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		void BuildStarting();

		/// <summary>
		/// BuildCompletionStatusEnum declares no members, so a handler can only test the number it
		/// receives.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		void BuildDone([In] BuildCompletionStatusEnum BuildStatus);

		/// <summary>
		/// Cancel is in/out: a handler that sets it true hands true back to the host in the same
		/// variable.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		void StepStarting([In] [MarshalAs(UnmanagedType.Interface)] IStep Step, [In, Out] ref bool Cancel);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		void StepStarted([In] [MarshalAs(UnmanagedType.Interface)] IStep Step);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(5)]
		void StepDone([In] [MarshalAs(UnmanagedType.Interface)] IStep Step);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(6)]
		void BuildMessage([In] [MarshalAs(UnmanagedType.BStr)] string Message, [In] LogLevelEnum LogLevel);
	}

	//************************************************************************
	//* Event interfaces: the runtime reaches each provider through the
	//* ComEventInterface attribute.
	//************************************************************************
	[ComEventInterface(typeof(ApplicationEvents), typeof(ApplicationEvents_EventProvider))]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[ComVisible(false)]
	public interface ApplicationEvents_Event
	{
		void add_ProjectModified(ApplicationEvents_ProjectModifiedEventHandler value);
		void remove_ProjectModified(ApplicationEvents_ProjectModifiedEventHandler value);
		void add_PromptMacroValue(ApplicationEvents_PromptMacroValueEventHandler value);
		void remove_PromptMacroValue(ApplicationEvents_PromptMacroValueEventHandler value);
		void add_MacroModified(ApplicationEvents_MacroModifiedEventHandler value);
		void remove_MacroModified(ApplicationEvents_MacroModifiedEventHandler value);
		void add_ProjectSaved(ApplicationEvents_ProjectSavedEventHandler value);
		void remove_ProjectSaved(ApplicationEvents_ProjectSavedEventHandler value);
		void add_GlobalSubroutineStepsLoaded(ApplicationEvents_GlobalSubroutineStepsLoadedEventHandler value);
		void remove_GlobalSubroutineStepsLoaded(ApplicationEvents_GlobalSubroutineStepsLoadedEventHandler value);
		void add_PromptPassword(ApplicationEvents_PromptPasswordEventHandler value);
		void remove_PromptPassword(ApplicationEvents_PromptPasswordEventHandler value);
	}

	/// <summary>
	/// When a COM object is used through this interface, the runtime creates the named provider
	/// with that object; Provider&lt;T&gt; in the tests does the same by reading the attribute.
	/// </summary>
	[ComEventInterface(typeof(BuilderEvents), typeof(BuilderEvents_EventProvider))]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[ComVisible(false)]
	public interface BuilderEvents_Event
	{
		/// <summary>
		/// Each add_ advises its own sink, so adding one delegate twice gives two calls. A remove_
		/// drops one matching sink and ignores a delegate that was never added. The last remove
		/// releases the connection point, and a later add looks it up again.
		/// </summary>
		void add_BuildStarting(BuilderEvents_BuildStartingEventHandler value);
		void remove_BuildStarting(BuilderEvents_BuildStartingEventHandler value);
		void add_BuildDone(BuilderEvents_BuildDoneEventHandler value);
		void remove_BuildDone(BuilderEvents_BuildDoneEventHandler value);
		void add_StepStarting(BuilderEvents_StepStartingEventHandler value);
		void remove_StepStarting(BuilderEvents_StepStartingEventHandler value);
		void add_StepStarted(BuilderEvents_StepStartedEventHandler value);
		void remove_StepStarted(BuilderEvents_StepStartedEventHandler value);
		void add_StepDone(BuilderEvents_StepDoneEventHandler value);
		void remove_StepDone(BuilderEvents_StepDoneEventHandler value);
		void add_BuildMessage(BuilderEvents_BuildMessageEventHandler value);
		void remove_BuildMessage(BuilderEvents_BuildMessageEventHandler value);
	}

	//************************************************************************
	//* Event delegates
	//************************************************************************
	[ComVisible(false)] public delegate void ApplicationEvents_ProjectModifiedEventHandler();
	/// <summary>
	/// Each ref parameter stands for an [In, Out] parameter of the source method, so what the
	/// handler assigns is what the host reads back.
	/// </summary>
	[ComVisible(false)] public delegate void ApplicationEvents_PromptMacroValueEventHandler(string PromptText, ref bool UseDefaultValue, ref string ReturnValue);
	[ComVisible(false)] public delegate void ApplicationEvents_MacroModifiedEventHandler(IMacro pMacro, ModificationTypeEnum ModificationType);
	[ComVisible(false)] public delegate void ApplicationEvents_ProjectSavedEventHandler();
	[ComVisible(false)] public delegate void ApplicationEvents_GlobalSubroutineStepsLoadedEventHandler();
	[ComVisible(false)] public delegate void ApplicationEvents_PromptPasswordEventHandler(ref string PromptText);

	[ComVisible(false)] public delegate void BuilderEvents_BuildStartingEventHandler();
	[ComVisible(false)] public delegate void BuilderEvents_BuildDoneEventHandler(BuildCompletionStatusEnum BuildStatus);
	[ComVisible(false)] public delegate void BuilderEvents_StepStartingEventHandler(IStep Step, ref bool Cancel);
	[ComVisible(false)] public delegate void BuilderEvents_StepStartedEventHandler(IStep Step);
	[ComVisible(false)] public delegate void BuilderEvents_StepDoneEventHandler(IStep Step);
	[ComVisible(false)] public delegate void BuilderEvents_BuildMessageEventHandler(string Message, LogLevelEnum LogLevel);

	//************************************************************************
	//* The providers' own Finalize(): Dispose() runs it to let go of the host.
	//************************************************************************
	internal sealed partial class ApplicationEvents_EventProvider
	{
		/// <summary>
		/// Unadvises every sink still listed and releases the connection point.
		/// </summary>
		public void Finalize()
		{
			// The provider locks on itself. A repeated call finds m_ConnectionPoint null and does
			// nothing, which lets the third test dispose twice.
			System.Threading.Monitor.Enter(this);
			try
			{
				// A null point means nothing is advised, so the whole block is skipped.
				if (m_ConnectionPoint != null)
				{
					// Each cookie is the one Advise returned for that sink; unadvising them all
					// stops the host calling sinks that are about to be dropped.
					foreach (ApplicationEvents_SinkHelper sinkHelper in m_aEventSinkHelpers)
						m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
					// Drops the wrapper's reference to the host's point; the third test checks
					// that no reference but the host's own remains.
					Marshal.ReleaseComObject(m_ConnectionPoint);
					m_ConnectionPoint = null;
					m_aEventSinkHelpers = null;
				}
			}
			finally
			{
				// Exit sits in finally so that a failing Unadvise or release still frees the lock.
				System.Threading.Monitor.Exit(this);
			}
		}
	}

	internal sealed partial class BuilderEvents_EventProvider
	{
		/// <summary>
		/// Unadvises every sink still listed and releases the connection point.
		/// </summary>
		public void Finalize()
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_ConnectionPoint != null)
				{
					foreach (BuilderEvents_SinkHelper sinkHelper in m_aEventSinkHelpers)
						m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
					Marshal.ReleaseComObject(m_ConnectionPoint);
					m_ConnectionPoint = null;
					m_aEventSinkHelpers = null;
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}
	}
}
