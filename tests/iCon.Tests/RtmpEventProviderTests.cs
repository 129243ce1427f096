/*
 * Drives _IRtmpComEvents_EventProvider with a fake COM connection point to check how event
 * subscriptions map to advised sinks. The provider asks the container for the connection point of
 * the event interface's GUID and advises one sink per subscribed event. It unadvises by cookie
 * when a handler is removed or the provider is disposed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using ElmeLix;
using Xunit;

namespace iCon.Tests
{
    public class RtmpEventProviderTests
    {
        // Stands in for the RTMP component: hands out itself as the connection point and keeps
        // the advised sinks by cookie.
        class FakeConnectionPoint : IConnectionPointContainer, IConnectionPoint
        {
            public Guid riid;
            /// <summary>
            /// Advised sinks keyed by cookie; the test calls into them as the COM source would.
            /// </summary>
            public Dictionary<int, object> sinks = new Dictionary<int, object>();
            /// <summary>
            /// Cookies in the order Unadvise received them, used by the ordering asserts.
            /// </summary>
            public List<int> unadvised = new List<int>();
            /// <summary>
            /// Incremented before use, so the first cookie handed out is 101 and the second 102.
            /// </summary>
            int iNextCookie = 100;

            public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP) { this.riid = riid; ppCP = this; }
            public void Advise(object pUnkSink, out int pdwCookie) { pdwCookie = ++iNextCookie; sinks.Add(pdwCookie, pUnkSink); }
            public void Unadvise(int dwCookie) { unadvised.Add(dwCookie); sinks.Remove(dwCookie); }
            public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) { throw new NotImplementedException(); }
            public void GetConnectionInterface(out Guid pIID) { throw new NotImplementedException(); }
            public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) { throw new NotImplementedException(); }
            public void EnumConnections(out IEnumConnections ppEnum) { throw new NotImplementedException(); }
        }

        [Fact]
        public void SinksForwardOnlyTheirOwnEventAndAreUnadvisedByCookie()
        {
            FakeConnectionPoint cp = new FakeConnectionPoint();
            _IRtmpComEvents_EventProvider provider = new _IRtmpComEvents_EventProvider(cp);
            List<string> calls = new List<string>();
            _IRtmpComEvents_RtmpProgressEventHandler onProgress = p => calls.Add("progress " + p);
            _IRtmpComEvents_RtmpErrorEventHandler onError = e => calls.Add("error " + e);
            provider.RtmpProgress += onProgress;
            provider.RtmpError += onError;
            Assert.Equal(typeof(_IRtmpComEvents).GUID, cp.riid);

            // Every sink receives all three calls, but each must forward only the event it was
            // advised for; RtmpStart has no handler, so it adds nothing.
            foreach (_IRtmpComEvents sink in cp.sinks.Values)
            {
                sink.RtmpProgress(42);
                sink.RtmpStart();
                sink.RtmpError(7);
            }
            Assert.Equal(new[] { "progress 42", "error 7" }, calls);

            provider.RtmpError -= onError;
            // RtmpError was subscribed second, so its sink holds cookie 102.
            Assert.Equal(new[] { 102 }, cp.unadvised);
            provider.Dispose();
            // Dispose unadvises the remaining progress sink, cookie 101.
            Assert.Equal(new[] { 102, 101 }, cp.unadvised);
        }
    }
}
