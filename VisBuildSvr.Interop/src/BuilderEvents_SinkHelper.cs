/*
 * Adapts the COM BuilderEvents connection point, which reports build and step progress, to .NET
 * delegates. BuilderEvents_EventProvider holds the container and, on each add_ call, creates a
 * BuilderEvents_SinkHelper carrying one delegate, advises it on a connection point found on first
 * use, and records it with its cookie. The COM source calls each advised sink, and a sink forwards
 * the call only when its slot for that event is filled. A remove_ call unadvises the first
 * matching sink and releases the connection point when the list empties, all while holding a lock
 * on the provider.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace VisBuildSvr.Interop
{
	/// <summary>
	/// Object passed to Advise so the COM builder can call its BuilderEvents methods; no class
	/// interface is generated and the type is hidden in the type library.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	public sealed class BuilderEvents_SinkHelper : BuilderEvents
	{
		/// <summary>
		/// Exactly one slot is filled per sink by the add_ method that created it; the rest stay
		/// null.
		/// </summary>
		public BuilderEvents_BuildStartingEventHandler m_BuildStartingDelegate;
		public BuilderEvents_BuildDoneEventHandler m_BuildDoneDelegate;
		public BuilderEvents_StepStartingEventHandler m_StepStartingDelegate;
		public BuilderEvents_StepStartedEventHandler m_StepStartedDelegate;
		public BuilderEvents_StepDoneEventHandler m_StepDoneDelegate;
		public BuilderEvents_BuildMessageEventHandler m_BuildMessageDelegate;
		/// <summary>
		/// Cookie from Advise, kept so the matching remove_ method can Unadvise this sink alone.
		/// </summary>
		public int m_dwCookie;

		public void BuildStarting()
		{
			// Each sink is called for every builder event, so without this check a sink made for
			// another event would invoke a null delegate.
			if (m_BuildStartingDelegate != null)
				m_BuildStartingDelegate();
		}

		public void BuildDone(BuildCompletionStatusEnum BuildStatus)
		{
			if (m_BuildDoneDelegate != null)
				m_BuildDoneDelegate(BuildStatus);
		}

		/// <summary>
		/// Cancel is passed by ref, so the value the handler leaves in it is returned to the COM
		/// caller for this sink.
		/// </summary>
		public void StepStarting(IStep Step, ref bool Cancel)
		{
			if (m_StepStartingDelegate != null)
				m_StepStartingDelegate(Step, ref Cancel);
		}

		public void StepStarted(IStep Step)
		{
			if (m_StepStartedDelegate != null)
				m_StepStartedDelegate(Step);
		}

		public void StepDone(IStep Step)
		{
			if (m_StepDoneDelegate != null)
				m_StepDoneDelegate(Step);
		}

		public void BuildMessage(string Message, LogLevelEnum LogLevel)
		{
			if (m_BuildMessageDelegate != null)
				m_BuildMessageDelegate(Message, LogLevel);
		}

		/// <summary>
		/// Starts with no handler and cookie 0; the provider sets the cookie and one delegate right
		/// after Advise succeeds.
		/// </summary>
		internal BuilderEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_BuildStartingDelegate = null;
			m_BuildDoneDelegate = null;
			m_StepStartingDelegate = null;
			m_StepStartedDelegate = null;
			m_StepDoneDelegate = null;
			m_BuildMessageDelegate = null;
		}
	}

	internal sealed partial class BuilderEvents_EventProvider : IDisposable, BuilderEvents_Event
	{
		/// <summary>
		/// Container cast from the constructor argument; used only by Init to find the connection
		/// point.
		/// </summary>
		private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
		/// <summary>
		/// Sinks in add order, one per registered handler; null until the first add and after the
		/// last removal.
		/// </summary>
		private System.Collections.ArrayList m_aEventSinkHelpers;
		/// <summary>
		/// Null while no handler is connected; add_ methods test it to run Init on demand.
		/// </summary>
		private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

		/// <summary>
		/// Uses the GUID of the BuilderEvents interface to find its connection point, and resets
		/// the sink list to empty.
		/// </summary>
		private void Init()
		{
			Guid iid = typeof(BuilderEvents).GUID;
			m_ConnectionPointContainer.FindConnectionPoint(ref iid, out m_ConnectionPoint);
			m_aEventSinkHelpers = new System.Collections.ArrayList();
		}

		/// <summary>
		/// Runs under Monitor on this instance, so concurrent adds and removes cannot interleave on
		/// the list or the connection point.
		/// </summary>
		public void add_BuildStarting(BuilderEvents_BuildStartingEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_ConnectionPoint == null)
					Init();
				BuilderEvents_SinkHelper sinkHelper = new BuilderEvents_SinkHelper();
				int cookie = 0;
				// Advise must succeed before the sink is stored; on failure nothing is added and
				// the lock is released in finally.
				m_ConnectionPoint.Advise(sinkHelper, out cookie);
				sinkHelper.m_dwCookie = cookie;
				sinkHelper.m_BuildStartingDelegate = value;
				m_aEventSinkHelpers.Add(sinkHelper);
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Scans from the front and stops at the first sink whose BuildStarting slot equals value;
		/// no match leaves everything as it was.
		/// </summary>
		public void remove_BuildStarting(BuilderEvents_BuildStartingEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_aEventSinkHelpers != null)
				{
					// Taken before RemoveAt; the break right after the removal keeps the loop from
					// reading past the shortened list.
					int count = m_aEventSinkHelpers.Count;
					for (int index = 0; index < count; index++)
					{
						BuilderEvents_SinkHelper sinkHelper = (BuilderEvents_SinkHelper)m_aEventSinkHelpers[index];
						if (sinkHelper.m_BuildStartingDelegate != null && sinkHelper.m_BuildStartingDelegate.Equals(value))
						{
							m_aEventSinkHelpers.RemoveAt(index);
							m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							// Since count predates the removal, 1 means the list is now empty; the
							// connection point is released and both fields nulled. With three
							// handlers added, only the third removal sees count 1.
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
		/// Same steps as add_BuildStarting, filling only the BuildDone slot.
		/// </summary>
		public void add_BuildDone(BuilderEvents_BuildDoneEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_ConnectionPoint == null)
					Init();
				BuilderEvents_SinkHelper sinkHelper = new BuilderEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(sinkHelper, out cookie);
				sinkHelper.m_dwCookie = cookie;
				sinkHelper.m_BuildDoneDelegate = value;
				m_aEventSinkHelpers.Add(sinkHelper);
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		/// <summary>
		/// The emptiness test counts sinks of all six events, so removing the last BuildDone
		/// handler keeps the connection if a StepDone handler is still registered.
		/// </summary>
		public void remove_BuildDone(BuilderEvents_BuildDoneEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_aEventSinkHelpers != null)
				{
					int count = m_aEventSinkHelpers.Count;
					for (int index = 0; index < count; index++)
					{
						BuilderEvents_SinkHelper sinkHelper = (BuilderEvents_SinkHelper)m_aEventSinkHelpers[index];
						if (sinkHelper.m_BuildDoneDelegate != null && sinkHelper.m_BuildDoneDelegate.Equals(value))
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

		public void add_StepStarting(BuilderEvents_StepStartingEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_ConnectionPoint == null)
					Init();
				BuilderEvents_SinkHelper sinkHelper = new BuilderEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(sinkHelper, out cookie);
				sinkHelper.m_dwCookie = cookie;
				sinkHelper.m_StepStartingDelegate = value;
				m_aEventSinkHelpers.Add(sinkHelper);
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Delegate.Equals matches on target and method, so passing a freshly built delegate for
		/// the same method and instance is enough to remove it.
		/// </summary>
		public void remove_StepStarting(BuilderEvents_StepStartingEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_aEventSinkHelpers != null)
				{
					int count = m_aEventSinkHelpers.Count;
					for (int index = 0; index < count; index++)
					{
						BuilderEvents_SinkHelper sinkHelper = (BuilderEvents_SinkHelper)m_aEventSinkHelpers[index];
						if (sinkHelper.m_StepStartingDelegate != null && sinkHelper.m_StepStartingDelegate.Equals(value))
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

		public void add_StepStarted(BuilderEvents_StepStartedEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_ConnectionPoint == null)
					Init();
				BuilderEvents_SinkHelper sinkHelper = new BuilderEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(sinkHelper, out cookie);
				sinkHelper.m_dwCookie = cookie;
				sinkHelper.m_StepStartedDelegate = value;
				m_aEventSinkHelpers.Add(sinkHelper);
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		public void remove_StepStarted(BuilderEvents_StepStartedEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_aEventSinkHelpers != null)
				{
					int count = m_aEventSinkHelpers.Count;
					for (int index = 0; index < count; index++)
					{
						BuilderEvents_SinkHelper sinkHelper = (BuilderEvents_SinkHelper)m_aEventSinkHelpers[index];
						if (sinkHelper.m_StepStartedDelegate != null && sinkHelper.m_StepStartedDelegate.Equals(value))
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

		public void add_StepDone(BuilderEvents_StepDoneEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_ConnectionPoint == null)
					Init();
				BuilderEvents_SinkHelper sinkHelper = new BuilderEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(sinkHelper, out cookie);
				sinkHelper.m_dwCookie = cookie;
				sinkHelper.m_StepDoneDelegate = value;
				m_aEventSinkHelpers.Add(sinkHelper);
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		/// <summary>
		/// A handler added twice has two sinks; each call removes only the first one found.
		/// </summary>
		public void remove_StepDone(BuilderEvents_StepDoneEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_aEventSinkHelpers != null)
				{
					int count = m_aEventSinkHelpers.Count;
					for (int index = 0; index < count; index++)
					{
						BuilderEvents_SinkHelper sinkHelper = (BuilderEvents_SinkHelper)m_aEventSinkHelpers[index];
						if (sinkHelper.m_StepDoneDelegate != null && sinkHelper.m_StepDoneDelegate.Equals(value))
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
		/// The sink it advises also receives the five other builder events, which it ignores since
		/// their slots are null.
		/// </summary>
		public void add_BuildMessage(BuilderEvents_BuildMessageEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_ConnectionPoint == null)
					Init();
				BuilderEvents_SinkHelper sinkHelper = new BuilderEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(sinkHelper, out cookie);
				sinkHelper.m_dwCookie = cookie;
				sinkHelper.m_BuildMessageDelegate = value;
				m_aEventSinkHelpers.Add(sinkHelper);
			}
			finally
			{
				System.Threading.Monitor.Exit(this);
			}
		}

		public void remove_BuildMessage(BuilderEvents_BuildMessageEventHandler value)
		{
			System.Threading.Monitor.Enter(this);
			try
			{
				if (m_aEventSinkHelpers != null)
				{
					int count = m_aEventSinkHelpers.Count;
					for (int index = 0; index < count; index++)
					{
						BuilderEvents_SinkHelper sinkHelper = (BuilderEvents_SinkHelper)m_aEventSinkHelpers[index];
						if (sinkHelper.m_BuildMessageDelegate != null && sinkHelper.m_BuildMessageDelegate.Equals(value))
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
		/// Throws InvalidCastException if the container does not implement
		/// IConnectionPointContainer; connecting waits for the first add.
		/// </summary>
		public BuilderEvents_EventProvider(object container)
		{
			m_ConnectionPointContainer = (IConnectionPointContainer)container;
		}

		/// <summary>
		/// SuppressFinalize after the explicit call keeps the garbage collector from finalizing
		/// this instance again.
		/// </summary>
		public void Dispose()
		{
			this.Finalize();
			GC.SuppressFinalize(this);
		}
	}
}
