/*
 * Checks the event providers against a managed Host. Host acts as the connection point container,
 * records each IID asked for in Found and each advised sink under its cookie in Sinks, and hands
 * out its point wrapped as a COM object. Provider<T> builds a provider from the event interface's
 * ComEventInterface attribute. Each test then calls the sinks directly as the host would, and
 * checks ref values, the pairing of adds and removes, release of the point and Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using VisBuildSvr.Interop;
using Xunit;

namespace VisBuildDotNET.Tests
{
	public class EventProviderTests
	{
		/// <summary>
		/// Gives GetTypedObjectForIUnknown a COM type to wrap pointers in, so the provider gets a
		/// wrapper that ReleaseComObject accepts.
		/// </summary>
		[ComImport, Guid("2CE51835-AF3A-4E82-B493-AC1DC2195AD2")]
		class ComObject { }

		// The host's side: a connection point container that hands out a connection point as a COM object
		// (one passed back through a COM call would reach the provider unwrapped under Mono).
		class Host : IConnectionPointContainer
		{
			public List<Guid> Found = new List<Guid>();
			public Dictionary<int, object> Sinks = new Dictionary<int, object>();
			IntPtr m_point;
			int m_next;

			public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
			{
				Found.Add(riid);
				m_point = Marshal.GetIUnknownForObject(new Point { Host = this });
				ppCP = (IConnectionPoint)Marshal.GetTypedObjectForIUnknown(m_point, typeof(ComObject));
			}

			// References to the last connection point handed out, besides the host's own.
			public int PointReferences()
			{
				// AddRef and then Release returns the current count; subtracting one leaves out
				// the reference GetIUnknownForObject gave the host. For example, a count of 2
				// while the provider holds the point gives 1, and after release the result is 0.
				Marshal.AddRef(m_point);
				return Marshal.Release(m_point) - 1;
			}

			class Point : IConnectionPoint
			{
				public Host Host;

				public void Advise(object pUnkSink, out int pdwCookie)
				{
					Host.Sinks[pdwCookie = ++Host.m_next] = pUnkSink;
				}

				public void Unadvise(int dwCookie)
				{
					Host.Sinks.Remove(dwCookie);
				}

				public void GetConnectionInterface(out Guid pIID) => throw new NotImplementedException();
				public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) => throw new NotImplementedException();
				public void EnumConnections(out IEnumConnections ppEnum) => throw new NotImplementedException();
			}

			public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) => throw new NotImplementedException();
		}

		// Creates the provider the way the runtime does, through the event interface's ComEventInterface.
		static T Provider<T>(Host host)
		{
			// The provider class is internal, hence the non-public binding flags; its constructor
			// receives the host as the connection point container.
			Type provider = typeof(T).GetCustomAttribute<ComEventInterfaceAttribute>().EventProvider;
			return (T)Activator.CreateInstance(provider, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
				null, new object[] { host }, null);
		}

		[Fact]
		public void HandlersAdvisedOnTheEventsInterfaceGetTheHostsCallsAndRefArguments()
		{
			var host = new Host();
			var events = Provider<BuilderEvents_Event>(host);
			events.add_StepStarting((IStep step, ref bool cancel) => cancel = true);
			Assert.Equal(new[] { typeof(BuilderEvents).GUID }, host.Found);
			bool cancelled = false;
			((BuilderEvents)host.Sinks.Values.Single()).StepStarting(null, ref cancelled);
			Assert.True(cancelled);

			// The same host serves both providers, so the builder's sink comes first in Sinks and
			// the loop skips it.
			var app = Provider<ApplicationEvents_Event>(host);
			app.add_PromptMacroValue((string text, ref bool useDefault, ref string value) => { useDefault = false; value = text + "!"; });
			app.add_PromptPassword((ref string text) => text = "secret");
			Assert.Equal(typeof(ApplicationEvents).GUID, host.Found.Last());
			bool useDefaultValue = true;
			string returned = "", password = "";
			foreach (ApplicationEvents sink in host.Sinks.Values.Skip(1))
			{
				sink.PromptMacroValue("value", ref useDefaultValue, ref returned);
				sink.PromptPassword(ref password);
			}
			Assert.False(useDefaultValue);
			Assert.Equal("value!", returned);
			Assert.Equal("secret", password);
		}

		[Fact]
		public void EachAddNeedsItsRemoveAndTheLastRemoveReleasesTheConnectionPoint()
		{
			var host = new Host();
			var events = Provider<BuilderEvents_Event>(host);
			int calls = 0;
			BuilderEvents_BuildStartingEventHandler handler = () => calls++;
			events.add_BuildStarting(handler);
			events.add_BuildStarting(handler);
			foreach (BuilderEvents sink in host.Sinks.Values)
				sink.BuildStarting();
			Assert.Equal(2, calls);

			// A new lambda is a different delegate, matches no sink, and removes nothing.
			events.remove_BuildStarting(() => calls++);
			events.remove_BuildStarting(handler);
			Assert.Single(host.Sinks);
			Assert.NotEqual(0, host.PointReferences());
			events.remove_BuildStarting(handler);
			Assert.Empty(host.Sinks);
			Assert.Equal(0, host.PointReferences());

			// Adding after the point was released makes the provider call FindConnectionPoint a
			// second time.
			events.add_BuildStarting(handler);
			Assert.Equal(2, host.Found.Count);
			Assert.Single(host.Sinks);
		}

		[Fact]
		public void DisposeUnadvisesEverySinkStillListed()
		{
			var host = new Host();
			var app = Provider<ApplicationEvents_Event>(host);
			app.add_ProjectSaved(() => { });
			app.add_ProjectModified(() => { });
			((IDisposable)app).Dispose();
			Assert.Empty(host.Sinks);
			Assert.Equal(0, host.PointReferences());
			((IDisposable)app).Dispose();
		}
	}
}
