using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace iCon
{
    /// <summary>
    /// Online lookups of the audio lists: cover images for wndCover and the freedb query string of
    /// an audio CD. Holds no WPF types.
    /// </summary>
    public class CFreedb
    {
        /// <summary>
        /// Asks the cover search page in the App.config setting CoverSearchUrl ({0} the URL-encoded
        /// term) and returns the .jpg and .jpeg images it shows or links, as absolute addresses in
        /// page order without repeats. An empty setting gives no links; a failed request throws to
        /// the caller.
        /// </summary>
        public string[] searchCoverLink(string term)
        {
            List<string> coverLinks = new List<string>();
            string sSearchUrl = ConfigurationManager.AppSettings["CoverSearchUrl"];
            if (sSearchUrl == null || sSearchUrl.Length <= 0)
            {
                return coverLinks.ToArray();
            }

            WebRequest request = WebRequest.Create(string.Format(sSearchUrl, HttpUtility.UrlEncode(term)));
            Uri pageUri;
            string sPage;
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                // Relative links count from the page that answered, after any redirect.
                pageUri = response.ResponseUri;
                sPage = reader.ReadToEnd();
            }

            // img src and a href, quoted or not
            foreach (Match m in Regex.Matches(sPage, @"<(?:img\b[^>]*?\bsrc|a\b[^>]*?\bhref)\s*=\s*[""']?([^""'\s>]+)", RegexOptions.IgnoreCase))
            {
                Uri linkUri;
                if (!Uri.TryCreate(pageUri, HttpUtility.HtmlDecode(m.Groups[1].Value), out linkUri))
                {
                    continue;
                }
                string sPath = linkUri.AbsolutePath.ToLower();
                if ((sPath.EndsWith(".jpg") || sPath.EndsWith(".jpeg")) && !coverLinks.Contains(linkUri.AbsoluteUri))
                {
                    coverLinks.Add(linkUri.AbsoluteUri);
                }
            }
            return coverLinks.ToArray();
        }

        /// <summary>
        /// Builds the freedb query "discid ntracks offset1 ... offsetN seconds" from the Track*.cda
        /// files of an audio CD, in track order. Returns null when no file is a readable CDDA track.
        /// </summary>
        public string getQueryString(string[] cdaFiles)
        {
            // track number -> start sector and length in sectors
            SortedDictionary<int, int[]> tracks = new SortedDictionary<int, int[]>();
            foreach (string sFile in cdaFiles)
            {
                byte[] data;
                try
                {
                    data = File.ReadAllBytes(sFile);
                }
                catch
                {
                    continue;
                }
                // 44 bytes "RIFF" size "CDDA" "fmt " ...: the track number (16 bit) at 22, the start
                // sector at 28 and the length in sectors at 32, little endian, without the lead-in.
                if (data.Length < 44 || Encoding.ASCII.GetString(data, 8, 4) != "CDDA")
                {
                    continue;
                }
                tracks[BitConverter.ToUInt16(data, 22)] = new int[] { BitConverter.ToInt32(data, 28), BitConverter.ToInt32(data, 32) };
            }
            if (tracks.Count <= 0)
            {
                return null;
            }

            // Offsets are frames (75 a second) including the 150-frame lead-in. The id sums the
            // digits of each track's start second; the lead-out follows the last track.
            string sOffsets = "";
            int iDigitSum = 0;
            int iFirstOffset = -1;
            int iLeadOut = 0;
            foreach (int[] track in tracks.Values)
            {
                int iOffset = track[0] + 150;
                if (iFirstOffset < 0)
                {
                    iFirstOffset = iOffset;
                }
                sOffsets += " " + iOffset;
                for (int iSec = iOffset / 75; iSec > 0; iSec /= 10)
                {
                    iDigitSum += iSec % 10;
                }
                iLeadOut = iOffset + track[1];
            }
            int iLength = iLeadOut / 75 - iFirstOffset / 75;
            uint discId = (uint)(iDigitSum % 0xff) << 24 | (uint)iLength << 8 | (uint)tracks.Count;

            return discId.ToString("x8") + " " + tracks.Count + sOffsets + " " + iLeadOut / 75;
        }
    }
}
