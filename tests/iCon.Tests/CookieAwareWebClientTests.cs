/*
 * Runs CookieAwareWebClient against a local HttpListener that answers two requests. The listener
 * records each request's Cookie header and sets a session cookie. The asserts show that the client
 * sends the cookies already in the given container and stores the server's cookie there for the
 * next request.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace iCon.Tests
{
    public class CookieAwareWebClientTests
    {
        [Fact]
        public void SendsTheContainersCookiesAndKeepsTheServersCookie()
        {
            // Port 0 gets a free port from the OS, which is released before the listener claims
            // it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string sUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();

            CookieContainer cookies = new CookieContainer();
            cookies.Add(new Uri(sUrl), new Cookie("page", "1"));
            string[] sReceived = new string[2];
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(sUrl);
                listener.Start();
                Task server = Task.Run(() =>
                {
                    for (int i = 0; i < 2; i++)
                    {
                        HttpListenerContext context = listener.GetContext();
                        sReceived[i] = context.Request.Headers["Cookie"];
                        context.Response.AppendHeader("Set-Cookie", "session=abc; Path=/");
                        context.Response.Close();
                    }
                });
                using (CookieAwareWebClient client = new CookieAwareWebClient(cookies))
                {
                    client.DownloadString(sUrl);
                    client.DownloadString(sUrl);
                }
                // Wait returns false after ten seconds, so a server still blocked in GetContext
                // fails the test instead of hanging it.
                Assert.True(server.Wait(10000));
            }

            Assert.Contains("page=1", sReceived[0]);
            // The session cookie is first set in the response to this request, so it cannot be in
            // the request itself.
            Assert.DoesNotContain("session", sReceived[0]);
            Assert.Contains("session=abc", sReceived[1]);
        }
    }
}
