/*
 * Tests two helpers of CFreedb without any outside network. The cover search is pointed by
 * configuration at a local HttpListener that serves a fixed page, and the query string is built
 * from synthetic .cda files in a temporary folder. The cover search URL comes from AppSettings, so
 * each search runs in a throwaway AppDomain whose configuration file holds the URL. The links
 * travel back through that domain's data slots.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace iCon.Tests
{
    public class CFreedbTests
    {
        // AppSettings is read-only and read once a domain, so the search runs in a new domain
        // whose config file holds the setting.
        static string[] SearchCoverLinkWith(string sCoverSearchUrl)
        {
            string sConfig = Path.GetTempFileName();
            File.WriteAllText(sConfig, "<configuration><appSettings><add key=\"CoverSearchUrl\" value=\"" + sCoverSearchUrl + "\" /></appSettings></configuration>");
            // CodeBase: the test folder, also when the runner shadow-copies or runs without domains
            string sTestDir = Path.GetDirectoryName(new Uri(typeof(CFreedbTests).Assembly.CodeBase).LocalPath);
            AppDomain domain = AppDomain.CreateDomain("CoverSearch", null, new AppDomainSetup { ApplicationBase = sTestDir, ConfigurationFile = sConfig });
            // The callback runs inside the new domain and returns nothing, so SearchAbbaGold
            // stores its result with SetData and it is read back with GetData before the domain is
            // unloaded.
            domain.DoCallBack(SearchAbbaGold);
            string[] links = (string[])domain.GetData("links");
            AppDomain.Unload(domain);
            File.Delete(sConfig);
            return links;
        }

        static void SearchAbbaGold()
        {
            AppDomain.CurrentDomain.SetData("links", new CFreedb().searchCoverLink("abba gold"));
        }

        [Fact]
        public void SearchCoverLinkReturnsAbsoluteJpegLinksOnce()
        {
            // Binding to port 0 lets the OS pick a free port, which is then released and reused as
            // the HttpListener prefix.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int iPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string sBase = "http://127.0.0.1:" + iPort + "/";

            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(sBase);
                listener.Start();
                string sRawUrl = null;
                Task serve = Task.Run(() =>
                {
                    HttpListenerContext ctx = listener.GetContext();
                    sRawUrl = ctx.Request.RawUrl;
                    // The page mixes cases the search must tell apart: a relative .jpg resolved
                    // against the search URL, a single-quoted absolute link with an upper-case
                    // .JPEG extension that is kept, a repeated a.jpg that must be dropped, and an
                    // .html and a .png link that must be ignored.
                    byte[] page = Encoding.UTF8.GetBytes(
                        "<html><body><img src=\"img/a.jpg\"><a href='http://example.org/b.JPEG'>b</a>" +
                        "<a href=\"img/a.jpg\">again</a><a href=\"/info.html\">info</a><img src=/c.png></body></html>");
                    ctx.Response.OutputStream.Write(page, 0, page.Length);
                    ctx.Response.Close();
                });

                // The query fills the {0} placeholder, and the raw URL assert below shows the
                // space sent as +.
                string[] links = SearchCoverLinkWith(sBase + "covers/search?q={0}");
                Assert.Equal(new[] { sBase + "covers/img/a.jpg", "http://example.org/b.JPEG" }, links);
                serve.Wait();
                Assert.Equal("/covers/search?q=abba+gold", sRawUrl);
            }

            // With an empty CoverSearchUrl the search must return an empty array rather than
            // throw.
            Assert.Empty(SearchCoverLinkWith(""));
        }

        [Fact]
        public void GetQueryStringFollowsFreedbDiscId()
        {
            string sDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(sDir);
            // track, start sector, length in sectors
            int[,] tracks = { { 3, 40400, 22480 }, { 1, 0, 18010 }, { 2, 18010, 22390 } };
            string[] files = new string[4];
            for (int i = 0; i < 3; i++)
            {
                // Each file is a minimal 44 bytes: RIFF at 0, CDDAfmt at 8, then the track number
                // at 22, the start sector at 28 and the length at 32, where getQueryString is
                // expected to read them.
                byte[] cda = new byte[44];
                Encoding.ASCII.GetBytes("RIFF").CopyTo(cda, 0);
                Encoding.ASCII.GetBytes("CDDAfmt ").CopyTo(cda, 8);
                BitConverter.GetBytes((ushort)tracks[i, 0]).CopyTo(cda, 22);
                BitConverter.GetBytes(tracks[i, 1]).CopyTo(cda, 28);
                BitConverter.GetBytes(tracks[i, 2]).CopyTo(cda, 32);
                files[i] = Path.Combine(sDir, "Track0" + tracks[i, 0] + ".cda");
                File.WriteAllBytes(files[i], cda);
            }
            files[3] = Path.Combine(sDir, "desktop.ini");
            File.WriteAllText(files[3], "[.ShellClassInfo]");

            // offsets +150: 150, 18160, 40550; lead-out 40550+22480 = 63030 -> 840 s.
            // start seconds 2, 242, 540 (floored): digit sums 2+8+9 = 19 = 0x13;
            // length 840-2 = 838 = 0x346; 3 tracks -> 0x13 0346 03.
            Assert.Equal("13034603 3 150 18160 40550 840", new CFreedb().getQueryString(files));
            // A list with no .cda file yields null, not an empty query.
            Assert.Null(new CFreedb().getQueryString(new[] { files[3] }));
            Directory.Delete(sDir, true);
        }
    }
}
