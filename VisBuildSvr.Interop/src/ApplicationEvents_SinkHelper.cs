/*
 * Bridges COM connection-point events of the ApplicationEvents source interface to .NET delegates.
 * ApplicationEvents_EventProvider wraps a connection-point container. Each add_ call finds the
 * connection point on first use, creates a fresh ApplicationEvents_SinkHelper holding only that
 * one delegate, advises it and keeps it in a list with its cookie. When COM fires an event, each
 * advised sink forwards it only if its own slot for that event is set. Each remove_ call unadvises
 * the first matching sink and releases the connection point once the list is empty, with every add
 * and remove locking on the provider instance.
 */
using System;
using System.Runtime.InteropServices;

namespace VisBuildSvr.Interop
{
	/// <summary>
	/// Sink object handed to IConnectionPoint.Advise; the COM side calls its ApplicationEvents
	/// methods, so no class interface is generated for it and the type is hidden in the type
	/// library.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[ClassInterface(ClassInterfaceType.None)]
	public sealed class ApplicationEvents_SinkHelper : ApplicationEvents
	{
		/// <summary>
		/// An add_ method fills exactly one of these six slots on a new sink; the other five stay
		/// null, so this sink ignores those events.
		/// </summary>
		public ApplicationEvents_ProjectModifiedEventHandler m_ProjectModifiedDelegate;
		public ApplicationEvents_PromptMacroValueEventHandler m_PromptMacroValueDelegate;
		public ApplicationEvents_MacroModifiedEventHandler m_MacroModifiedDelegate;
		public ApplicationEvents_ProjectSavedEventHandler m_ProjectSavedDelegate;
		public ApplicationEvents_GlobalSubroutineStepsLoadedEventHandler m_GlobalSubroutineStepsLoadedDelegate;
		public ApplicationEvents_PromptPasswordEventHandler m_PromptPasswordDelegate;
		/// <summary>
		/// Cookie returned by Advise for this sink; the remove_ methods pass it to Unadvise to
		/// disconnect exactly this sink and no other.
		/// </summary>
		public int m_dwCookie;

		public void ProjectModified()
		{
			// Each advised sink is called for this event, and most carry no handler for it, so the
			// null check is what makes them ignore it.
			if (m_ProjectModifiedDelegate != null)
				m_ProjectModifiedDelegate();
		}

		/// <summary>
		/// UseDefaultValue and ReturnValue are passed by ref, so whatever the handler leaves in
		/// them is handed back to the COM caller when this call returns.
		/// </summary>
		public void PromptMacroValue(string PromptText, ref bool UseDefaultValue, ref string ReturnValue)
		{
			if (m_PromptMacroValueDelegate != null)
				m_PromptMacroValueDelegate(PromptText, ref UseDefaultValue, ref ReturnValue);
		}

		public void MacroModified(IMacro pMacro, ModificationTypeEnum ModificationType)
		{
			if (m_MacroModifiedDelegate != null)
				m_MacroModifiedDelegate(pMacro, ModificationType);
		}

		public void ProjectSaved()
		{
			if (m_ProjectSavedDelegate != null)
				m_ProjectSavedDelegate();
		}

		public void GlobalSubroutineStepsLoaded()
		{
			if (m_GlobalSubroutineStepsLoadedDelegate != null)
				m_GlobalSubroutineStepsLoadedDelegate();
		}

		/// <summary>
		/// PromptText is passed by ref, so a value the handler writes into it flows back to the COM
		/// caller.
		/// </summary>
		public void PromptPassword(ref string PromptText)
		{
			if (m_PromptPasswordDelegate != null)
				m_PromptPasswordDelegate(ref PromptText);
		}

		/// <summary>
		/// Only the provider can create sinks; with cookie 0 and every slot null, a sink forwards
		/// nothing until the provider advises it and fills one slot.
		/// </summary>
		internal ApplicationEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_ProjectModifiedDelegate = null;
			m_PromptMacroValueDelegate = null;
			m_MacroModifiedDelegate = null;
			m_ProjectSavedDelegate = null;
			m_GlobalSubroutineStepsLoadedDelegate = null;
			m_PromptPasswordDelegate = null;
		}
	}

	internal sealed partial class ApplicationEvents_EventProvider : IDisposable, ApplicationEvents_Event
	{
		/// <summary>
		/// Cast from the object given to the constructor and queried only in Init.
		/// </summary>
		private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
		/// <summary>
		/// One sink per registered handler, in add order; null before the first add and again after
		/// the last handler is removed.
		/// </summary>
		private System.Collections.ArrayList m_aEventSinkHelpers;
		/// <summary>
		/// Null means no sink is connected; the add_ methods test it to decide whether Init must
		/// run first.
		/// </summary>
		private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

		/// <summary>
		/// Looks up the connection point for the ApplicationEvents interface by its GUID and starts
		/// an empty sink list; runs on the first add and again on the first add after a removal
		/// emptied the list.
		/// </summary>
		private void Init()
		{
			Guid iid = typeof(ApplicationEvents).GUID;
			m_ConnectionPointContainer.FindConnectionPoint(ref iid, out m_ConnectionPoint);
			m_aEventSinkHelpers = new System.Collections.ArrayList();
		}

		/// <summary>
		/// Each handler gets its own sink and its own cookie, so adding the same delegate twice
		/// makes two connections and the handler runs twice per event.
		/// </summary>
		public void add_ProjectModified(ApplicationEvents_ProjectModifiedEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_ConnectionPoint == null)
					Init();
				ApplicationEvents_SinkHelper sinkHelper = new ApplicationEvents_SinkHelper();
				int cookie = 0;
				// Advise happens before the delegate is stored and the sink is listed; if Advise
				// throws, the sink is dropped, the list is unchanged and the finally block still
				// releases the lock.
				m_ConnectionPoint.Advise(sinkHelper, out cookie);
				sinkHelper.m_dwCookie = cookie;
				sinkHelper.m_ProjectModifiedDelegate = value;
				m_aEventSinkHelpers.Add(sinkHelper);
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Removes only the first sink whose ProjectModified slot equals value; an unknown handler,
		/// or a call before any add, changes nothing.
		/// </summary>
		public void remove_ProjectModified(ApplicationEvents_ProjectModifiedEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_aEventSinkHelpers != null)
				{
					// count is read before RemoveAt, and the loop breaks right after removing, so
					// the shrinking list never produces an out-of-range index.
					int count = m_aEventSinkHelpers.Count;
					for (int index = 0; index < count; index++)
					{
						ApplicationEvents_SinkHelper sinkHelper = (ApplicationEvents_SinkHelper)m_aEventSinkHelpers[index];
						if (sinkHelper.m_ProjectModifiedDelegate != null && sinkHelper.m_ProjectModifiedDelegate.Equals(value))
						{
							m_aEventSinkHelpers.RemoveAt(index);
							m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							// count was read before the removal, so a value of 1 means the list is
							// now empty; the connection point is released and both fields nulled
							// so the next add runs Init again. With handlers A and B added,
							// removing A sees count 2 and keeps the connection; removing B then
							// sees count 1 and releases it.
							if (count <= 1)
							{
								Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Same steps as add_ProjectModified, filling only the PromptMacroValue slot of the new
		/// sink.
		/// </summary>
		public void add_PromptMacroValue(ApplicationEvents_PromptMacroValueEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_ConnectionPoint == null)
					Init();
				ApplicationEvents_SinkHelper sinkHelper = new ApplicationEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(sinkHelper, out cookie);
				sinkHelper.m_dwCookie = cookie;
				sinkHelper.m_PromptMacroValueDelegate = value;
				m_aEventSinkHelpers.Add(sinkHelper);
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Delegate.Equals compares target and method, so a newly created delegate for the same
		/// method on the same instance matches the registered one.
		/// </summary>
		public void remove_PromptMacroValue(ApplicationEvents_PromptMacroValueEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_aEventSinkHelpers != null)
				{
					int count = m_aEventSinkHelpers.Count;
					for (int index = 0; index < count; index++)
					{
						ApplicationEvents_SinkHelper sinkHelper = (ApplicationEvents_SinkHelper)m_aEventSinkHelpers[index];
						if (sinkHelper.m_PromptMacroValueDelegate != null && sinkHelper.m_PromptMacroValueDelegate.Equals(value))
						{
							m_aEventSinkHelpers.RemoveAt(index);
							m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							if (count <= 1)
							{
								Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		public void add_MacroModified(ApplicationEvents_MacroModifiedEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_ConnectionPoint == null)
					Init();
				ApplicationEvents_SinkHelper sinkHelper = new ApplicationEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(sinkHelper, out cookie);
				sinkHelper.m_dwCookie = cookie;
				sinkHelper.m_MacroModifiedDelegate = value;
				m_aEventSinkHelpers.Add(sinkHelper);
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		/// <summary>
		/// count covers sinks of every event type, so the connection point stays open while any
		/// handler of any ApplicationEvents event remains.
		/// </summary>
		public void remove_MacroModified(ApplicationEvents_MacroModifiedEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_aEventSinkHelpers != null)
				{
					int count = m_aEventSinkHelpers.Count;
					for (int index = 0; index < count; index++)
					{
						ApplicationEvents_SinkHelper sinkHelper = (ApplicationEvents_SinkHelper)m_aEventSinkHelpers[index];
						if (sinkHelper.m_MacroModifiedDelegate != null && sinkHelper.m_MacroModifiedDelegate.Equals(value))
						{
							m_aEventSinkHelpers.RemoveAt(index);
							m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							if (count <= 1)
							{
								Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		public void add_ProjectSaved(ApplicationEvents_ProjectSavedEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_ConnectionPoint == null)
					Init();
				ApplicationEvents_SinkHelper sinkHelper = new ApplicationEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(sinkHelper, out cookie);
				sinkHelper.m_dwCookie = cookie;
				sinkHelper.m_ProjectSavedDelegate = value;
				m_aEventSinkHelpers.Add(sinkHelper);
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		public void remove_ProjectSaved(ApplicationEvents_ProjectSavedEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_aEventSinkHelpers != null)
				{
					int count = m_aEventSinkHelpers.Count;
					for (int index = 0; index < count; index++)
					{
						ApplicationEvents_SinkHelper sinkHelper = (ApplicationEvents_SinkHelper)m_aEventSinkHelpers[index];
						if (sinkHelper.m_ProjectSavedDelegate != null && sinkHelper.m_ProjectSavedDelegate.Equals(value))
						{
							m_aEventSinkHelpers.RemoveAt(index);
							m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							if (count <= 1)
							{
								Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Works like the other add_ methods; the sink it advises also receives the other five
		/// events but ignores them because their slots are null.
		/// </summary>
		public void add_GlobalSubroutineStepsLoaded(ApplicationEvents_GlobalSubroutineStepsLoadedEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_ConnectionPoint == null)
					Init();
				ApplicationEvents_SinkHelper sinkHelper = new ApplicationEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(sinkHelper, out cookie);
				sinkHelper.m_dwCookie = cookie;
				sinkHelper.m_GlobalSubroutineStepsLoadedDelegate = value;
				m_aEventSinkHelpers.Add(sinkHelper);
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		public void remove_GlobalSubroutineStepsLoaded(ApplicationEvents_GlobalSubroutineStepsLoadedEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_aEventSinkHelpers != null)
				{
					int count = m_aEventSinkHelpers.Count;
					for (int index = 0; index < count; index++)
					{
						ApplicationEvents_SinkHelper sinkHelper = (ApplicationEvents_SinkHelper)m_aEventSinkHelpers[index];
						if (sinkHelper.m_GlobalSubroutineStepsLoadedDelegate != null && sinkHelper.m_GlobalSubroutineStepsLoadedDelegate.Equals(value))
						{
							m_aEventSinkHelpers.RemoveAt(index);
							m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							if (count <= 1)
							{
								Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		public void add_PromptPassword(ApplicationEvents_PromptPasswordEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_ConnectionPoint == null)
					Init();
				ApplicationEvents_SinkHelper sinkHelper = new ApplicationEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(sinkHelper, out cookie);
				sinkHelper.m_dwCookie = cookie;
				sinkHelper.m_PromptPasswordDelegate = value;
				m_aEventSinkHelpers.Add(sinkHelper);
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		/// <summary>
		/// If the same handler was added twice, one call removes only the first of its two sinks; a
		/// second call is needed to remove the other.
		/// </summary>
		public void remove_PromptPassword(ApplicationEvents_PromptPasswordEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_aEventSinkHelpers != null)
				{
					int count = m_aEventSinkHelpers.Count;
					for (int index = 0; index < count; index++)
					{
						ApplicationEvents_SinkHelper sinkHelper = (ApplicationEvents_SinkHelper)m_aEventSinkHelpers[index];
						if (sinkHelper.m_PromptPasswordDelegate != null && sinkHelper.m_PromptPasswordDelegate.Equals(value))
						{
							m_aEventSinkHelpers.RemoveAt(index);
							m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							if (count <= 1)
							{
								Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		/// <summary>
		/// The container must implement IConnectionPointContainer or this cast throws
		/// InvalidCastException; no connection is made until the first add.
		/// </summary>
		public ApplicationEvents_EventProvider(object container)
		{
			m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)container;
		}

		/// <summary>
		/// SuppressFinalize after the explicit call stops the garbage collector from running
		/// finalization again for this instance.
		/// </summary>
		public void Dispose()
		{
			this.Finalize();
			GC.SuppressFinalize(this);
		}
	}
}
