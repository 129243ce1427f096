/*
 * Checks how CVideoSitesWatcher maps portal names to flags. It clears one public search_ or load_
 * field at a time through reflection, then asks about every portal name. A fresh watcher is made
 * for each case, and every other flag is expected to read as on, so a new watcher starts with all
 * flags enabled.
 */
using BelveVex;
using Xunit;

namespace iCon.Tests
{
    public class CVideoSitesWatcherTests
    {
        // Portal names as the program passes them, each with the flag suffix it must map to;
        // "Spike" counts as iFilm and "Google YouTube" takes the first match in the code's order.
        static readonly string[,] sPortals =
        {
            { "blip.tv", "BlipTV" }, { "Clipfish", "Clipfish" }, { "Dailymotion", "Dailymotion" },
            { "Google Video", "GoogleVideo" }, { "Google YouTube", "GoogleVideo" }, { "iFilm", "iFilm" },
            { "Spike", "iFilm" }, { "Metacafe", "Metacafe" }, { "MySpace", "MySpace" }, { "Vimeo", "Vimeo" },
            { "MyVideo", "MyVideo" }, { "NicoVideo", "NicoVideo" }, { "Sevenload", "Sevenload" },
            { "Yahoo", "Yahoo" }, { "YouTube", "YouTube" }, { "Mediathek", "MT" }
        };

        [Fact]
        public void EachNameReadsOnlyItsOwnPortalFlag()
        {
            foreach (string sPrefix in new[] { "search_", "load_" })
            {
                for (int i = 0; i < sPortals.GetLength(0); i++)
                {
                    CVideoSitesWatcher watcher = new CVideoSitesWatcher();
                    // Each suffix in the table must name a public field exactly; otherwise
                    // GetField returns null and this line fails.
                    typeof(CVideoSitesWatcher).GetField(sPrefix + sPortals[i, 1]).SetValue(watcher, false);
                    for (int j = 0; j < sPortals.GetLength(0); j++)
                    {
                        // Names that share a flag, such as iFilm and Spike, must both read off
                        // when that flag is cleared.
                        bool bOn = sPortals[j, 1] != sPortals[i, 1];
                        bool bRead = sPrefix == "search_" ? watcher.IsPortalSearchable(sPortals[j, 0]) : watcher.IsPortalDownloadable(sPortals[j, 0]);
                        Assert.True(bOn == bRead, sPrefix + sPortals[i, 1] + " off, " + sPortals[j, 0] + " read " + bRead);
                    }
                    // A name absent from the table maps to no flag and must read false.
                    Assert.False(watcher.IsPortalSearchable("Veoh"));
                    Assert.False(watcher.IsPortalDownloadable("Veoh"));
                }
            }
        }
    }
}
