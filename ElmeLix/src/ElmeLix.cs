/*
 * Exposes an RTMP download component to .NET through COM interop, with methods to start and cancel
 * a download and four callbacks for progress, start, stop and error codes. Calls go straight to
 * the COM object through IRtmpCom. Events travel the other way: subscribing on RtmpCom is routed
 * to _IRtmpComEvents_EventProvider, which finds the object's connection point on first use and
 * advises one sink helper per subscribed handler. Each sink forwards the COM callback to its
 * single delegate. When the last sink is unadvised, the connection point is released, and the next
 * subscription looks it up again.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace ElmeLix
{
	/// <summary>
	/// Dispatch-only callback interface the COM object calls; the DispId values, not the method
	/// order, decide which callback a notification reaches.
	/// </summary>
	[Guid("5968BA2C-2B27-461A-9616-499942BAA9BD")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComImport]
	public interface _IRtmpComEvents
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		void RtmpProgress(int lCurrentProgress);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		void RtmpStart();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		void RtmpStop();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		void RtmpError(int lErrorCode);
	}
	/// <summary>
	/// Dual interface, so callers can bind through the vtable or through IDispatch using DispIds 1
	/// and 2.
	/// </summary>
	[Guid("BA0DB822-05AE-4649-9AA0-9DEDDCED1D1A")]
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
	public interface IRtmpCom
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		void StartDownload();

		[DispId(2)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void CancelDownload();
	}
	/// <summary>
	/// ComSourceInterfaces names _IRtmpComEvents as the outgoing interface, which is what lets the
	/// extern events below be served by the event provider.
	/// </summary>
	[Guid("D267A2DA-6129-4F2C-8E56-F9EAC4E26A84")]
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[ComImport]
	[ComSourceInterfaces("ElmeLix._IRtmpComEvents\0\0")]
	public class RtmpComClass : IRtmpCom, RtmpCom, _IRtmpComEvents_Event
	{
		[DispId(1)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void StartDownload();

		[DispId(2)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void CancelDownload();

		[method: MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern event _IRtmpComEvents_RtmpProgressEventHandler RtmpProgress;

		[method: MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern event _IRtmpComEvents_RtmpStartEventHandler RtmpStart;

		[method: MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern event _IRtmpComEvents_RtmpStopEventHandler RtmpStop;

		[method: MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern event _IRtmpComEvents_RtmpErrorEventHandler RtmpError;
	}
	/// <summary>
	/// Shares IRtmpCom's GUID, and its CoClass attribute makes `new RtmpCom()` create an
	/// RtmpComClass instance.
	/// </summary>
	[Guid("BA0DB822-05AE-4649-9AA0-9DEDDCED1D1A")]
	[CoClass(typeof(RtmpComClass))]
	[ComImport]
	public interface RtmpCom : IRtmpCom, _IRtmpComEvents_Event
	{
	}
	/// <summary>
	/// ComEventInterface pairs the COM callback interface with the provider that implements these
	/// events through connection points.
	/// </summary>
	[ComEventInterface(typeof(_IRtmpComEvents), typeof(_IRtmpComEvents_EventProvider))]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[ComVisible(false)]
	public interface _IRtmpComEvents_Event
	{
		event _IRtmpComEvents_RtmpProgressEventHandler RtmpProgress;

		event _IRtmpComEvents_RtmpStartEventHandler RtmpStart;

		event _IRtmpComEvents_RtmpStopEventHandler RtmpStop;

		event _IRtmpComEvents_RtmpErrorEventHandler RtmpError;
	}
	[ComVisible(false)]
	public delegate void _IRtmpComEvents_RtmpProgressEventHandler(int lCurrentProgress);
	[ComVisible(false)]
	public delegate void _IRtmpComEvents_RtmpStartEventHandler();
	[ComVisible(false)]
	public delegate void _IRtmpComEvents_RtmpStopEventHandler();
	[ComVisible(false)]
	public delegate void _IRtmpComEvents_RtmpErrorEventHandler(int lErrorCode);
	/// <summary>
	/// One sink is advised per subscribed handler, and only one of its four delegates is set; the
	/// other callbacks reach it and do nothing because of the null checks.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[ClassInterface(ClassInterfaceType.None)]
	public sealed class _IRtmpComEvents_SinkHelper : _IRtmpComEvents
	{
		public _IRtmpComEvents_RtmpProgressEventHandler m_RtmpProgressDelegate;

		public _IRtmpComEvents_RtmpStartEventHandler m_RtmpStartDelegate;

		public _IRtmpComEvents_RtmpStopEventHandler m_RtmpStopDelegate;

		public _IRtmpComEvents_RtmpErrorEventHandler m_RtmpErrorDelegate;

		/// <summary>
		/// Cookie returned by Advise; Unadvise needs it to detach exactly this sink.
		/// </summary>
		public int m_dwCookie;

		public void RtmpProgress(int lCurrentProgress)
		{
			if (m_RtmpProgressDelegate != null)
			{
				m_RtmpProgressDelegate(lCurrentProgress);
			}
		}

		public void RtmpStart()
		{
			if (m_RtmpStartDelegate != null)
			{
				m_RtmpStartDelegate();
			}
		}

		public void RtmpStop()
		{
			if (m_RtmpStopDelegate != null)
			{
				m_RtmpStopDelegate();
			}
		}

		public void RtmpError(int lErrorCode)
		{
			if (m_RtmpErrorDelegate != null)
			{
				m_RtmpErrorDelegate(lErrorCode);
			}
		}

		/// <summary>
		/// The sink starts with no delegate; the provider advises it first and assigns the delegate
		/// afterwards, so a callback arriving in between is ignored rather than throwing.
		/// </summary>
		internal _IRtmpComEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_RtmpProgressDelegate = null;
			m_RtmpStartDelegate = null;
			m_RtmpStopDelegate = null;
			m_RtmpErrorDelegate = null;
		}
	}
	internal sealed partial class _IRtmpComEvents_EventProvider : _IRtmpComEvents_Event, IDisposable
	{
		/// <summary>
		/// Source object cast in the constructor; Init asks it for the connection point.
		/// </summary>
		private IConnectionPointContainer m_ConnectionPointContainer;

		/// <summary>
		/// Every advised sink, across all four events; null before the first subscription and again
		/// after the last removal.
		/// </summary>
		private ArrayList m_aEventSinkHelpers;

		/// <summary>
		/// Null means not connected; each add checks it to decide whether Init must run.
		/// </summary>
		private IConnectionPoint m_ConnectionPoint;

		/// <summary>
		/// Lazy setup, called under the lock from an add accessor whenever no connection point is
		/// held.
		/// </summary>
		private void Init()
		{
			IConnectionPoint ppCP = null;
			// Interface id of the outgoing callback interface whose connection point is requested.
			Guid riid = new Guid(new byte[16]
			{
				0x2C, 0xBA, 0x68, 0x59, 0x27, 0x2B, 0x1A, 0x46, 0x96, 0x16,
				0x49, 0x99, 0x42, 0xBA, 0xA9, 0xBD
			});
			// Any failure here propagates out of the add accessor, and m_ConnectionPoint stays
			// null, so the next add retries.
			m_ConnectionPointContainer.FindConnectionPoint(ref riid, out ppCP);
			m_ConnectionPoint = ppCP;
			m_aEventSinkHelpers = new ArrayList();
		}

		public event _IRtmpComEvents_RtmpProgressEventHandler RtmpProgress
		{
			add
			{
				// Locks the provider itself, so concurrent adds and removes on any of the four
				// events cannot interleave list and connection-point changes.
				Monitor.Enter(this);
				try
				{
					if (m_ConnectionPoint == null)
					{
						Init();
					}
					_IRtmpComEvents_SinkHelper sinkHelper = new _IRtmpComEvents_SinkHelper();
					int pdwCookie = 0;
					// Each handler gets its own Advise, so adding the same delegate twice yields
					// two sinks and two callbacks per event.
					m_ConnectionPoint.Advise(sinkHelper, out pdwCookie);
					sinkHelper.m_dwCookie = pdwCookie;
					sinkHelper.m_RtmpProgressDelegate = value;
					m_aEventSinkHelpers.Add(sinkHelper);
				}
				finally
				{
					Monitor.Exit(this);
				}
			}
			remove
			{
				Monitor.Enter(this);
				try
				{
					// Removing before any add, or after the last removal, is a no-op.
					if (m_aEventSinkHelpers == null)
					{
						return;
					}
					// The count is taken before RemoveAt, so count <= 1 means the list just became
					// empty. Example: Progress and Stop handlers give a count of 2; removing
					// Progress keeps the connection point, and removing Stop then sees a count of
					// 1 and releases it.
					int count = m_aEventSinkHelpers.Count;
					int index = 0;
					if (count > 0)
					{
						do
						{
							_IRtmpComEvents_SinkHelper sinkHelper = (_IRtmpComEvents_SinkHelper)m_aEventSinkHelpers[index];
							// Delegate equality compares target and method. Only the first
							// matching sink is removed, and if nothing matches, nothing changes.
							if (sinkHelper.m_RtmpProgressDelegate != null && sinkHelper.m_RtmpProgressDelegate.Equals(value))
							{
								m_aEventSinkHelpers.RemoveAt(index);
								m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
								// Releasing the connection point and dropping the list returns the
								// provider to its initial state, so a later add runs Init again.
								if (count <= 1)
								{
									Marshal.ReleaseComObject(m_ConnectionPoint);
									m_ConnectionPoint = null;
									m_aEventSinkHelpers = null;
								}
								break;
							}
							index++;
						}
						while (index < count);
					}
				}
				finally
				{
					Monitor.Exit(this);
				}
			}
		}

		/// <summary>
		/// Same add and remove scheme as RtmpProgress, but it matches and sets the start delegate.
		/// </summary>
		public event _IRtmpComEvents_RtmpStartEventHandler RtmpStart
		{
			add
			{
				Monitor.Enter(this);
				try
				{
					if (m_ConnectionPoint == null)
					{
						Init();
					}
					_IRtmpComEvents_SinkHelper sinkHelper = new _IRtmpComEvents_SinkHelper();
					int pdwCookie = 0;
					m_ConnectionPoint.Advise(sinkHelper, out pdwCookie);
					sinkHelper.m_dwCookie = pdwCookie;
					sinkHelper.m_RtmpStartDelegate = value;
					m_aEventSinkHelpers.Add(sinkHelper);
				}
				finally
				{
					Monitor.Exit(this);
				}
			}
			remove
			{
				Monitor.Enter(this);
				try
				{
					if (m_aEventSinkHelpers == null)
					{
						return;
					}
					int count = m_aEventSinkHelpers.Count;
					int index = 0;
					if (count > 0)
					{
						do
						{
							_IRtmpComEvents_SinkHelper sinkHelper = (_IRtmpComEvents_SinkHelper)m_aEventSinkHelpers[index];
							if (sinkHelper.m_RtmpStartDelegate != null && sinkHelper.m_RtmpStartDelegate.Equals(value))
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
							index++;
						}
						while (index < count);
					}
				}
				finally
				{
					Monitor.Exit(this);
				}
			}
		}

		/// <summary>
		/// Same scheme, for the stop delegate.
		/// </summary>
		public event _IRtmpComEvents_RtmpStopEventHandler RtmpStop
		{
			add
			{
				Monitor.Enter(this);
				try
				{
					if (m_ConnectionPoint == null)
					{
						Init();
					}
					_IRtmpComEvents_SinkHelper sinkHelper = new _IRtmpComEvents_SinkHelper();
					int pdwCookie = 0;
					m_ConnectionPoint.Advise(sinkHelper, out pdwCookie);
					sinkHelper.m_dwCookie = pdwCookie;
					sinkHelper.m_RtmpStopDelegate = value;
					m_aEventSinkHelpers.Add(sinkHelper);
				}
				finally
				{
					Monitor.Exit(this);
				}
			}
			remove
			{
				Monitor.Enter(this);
				try
				{
					if (m_aEventSinkHelpers == null)
					{
						return;
					}
					int count = m_aEventSinkHelpers.Count;
					int index = 0;
					if (count > 0)
					{
						do
						{
							_IRtmpComEvents_SinkHelper sinkHelper = (_IRtmpComEvents_SinkHelper)m_aEventSinkHelpers[index];
							if (sinkHelper.m_RtmpStopDelegate != null && sinkHelper.m_RtmpStopDelegate.Equals(value))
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
							index++;
						}
						while (index < count);
					}
				}
				finally
				{
					Monitor.Exit(this);
				}
			}
		}

		/// <summary>
		/// Same scheme, for the error delegate, which passes the COM error code through unchanged.
		/// </summary>
		public event _IRtmpComEvents_RtmpErrorEventHandler RtmpError
		{
			add
			{
				Monitor.Enter(this);
				try
				{
					if (m_ConnectionPoint == null)
					{
						Init();
					}
					_IRtmpComEvents_SinkHelper sinkHelper = new _IRtmpComEvents_SinkHelper();
					int pdwCookie = 0;
					m_ConnectionPoint.Advise(sinkHelper, out pdwCookie);
					sinkHelper.m_dwCookie = pdwCookie;
					sinkHelper.m_RtmpErrorDelegate = value;
					m_aEventSinkHelpers.Add(sinkHelper);
				}
				finally
				{
					Monitor.Exit(this);
				}
			}
			remove
			{
				Monitor.Enter(this);
				try
				{
					if (m_aEventSinkHelpers == null)
					{
						return;
					}
					int count = m_aEventSinkHelpers.Count;
					int index = 0;
					if (count > 0)
					{
						do
						{
							_IRtmpComEvents_SinkHelper sinkHelper = (_IRtmpComEvents_SinkHelper)m_aEventSinkHelpers[index];
							if (sinkHelper.m_RtmpErrorDelegate != null && sinkHelper.m_RtmpErrorDelegate.Equals(value))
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
							index++;
						}
						while (index < count);
					}
				}
				finally
				{
					Monitor.Exit(this);
				}
			}
		}

		/// <summary>
		/// The cast throws if the object passed in does not support connection points.
		/// </summary>
		public _IRtmpComEvents_EventProvider(object container)
		{
			m_ConnectionPointContainer = (IConnectionPointContainer)container;
		}

		/// <summary>
		/// Runs Finalize directly and then suppresses it, so the cleanup does not run a second time
		/// on the finalizer thread.
		/// </summary>
		public void Dispose()
		{
			Finalize();
			GC.SuppressFinalize(this);
		}
	}
}
