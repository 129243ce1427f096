using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace ElmeLix
{
	internal sealed partial class _IRtmpComEvents_EventProvider
	{
		/// <summary>
		/// Unadvises every listed sink by its cookie and releases the connection point, under the
		/// same lock as add and remove. A failure while the component is going away is swallowed.
		/// </summary>
		public void Finalize()
		{
			Monitor.Enter(this);
			try
			{
				if (m_ConnectionPoint != null)
				{
					foreach (_IRtmpComEvents_SinkHelper sinkHelper in m_aEventSinkHelpers)
					{
						m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
					}
					Marshal.ReleaseComObject(m_ConnectionPoint);
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				Monitor.Exit(this);
			}
		}
	}
}
