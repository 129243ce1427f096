// Stand-in for Freedb2, the freedb CD database client (an outside library; the freedb service is
// gone). It answers from a folder of freedb entry files (xmcd text with DISCID=, DTITLE=Artist /
// Album and TTITLEn= lines), the folder named by the App.config setting "FreedbFolder"; an entry's
// category is the name of the folder that holds its file.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;

namespace Freedb2
{
    public class QueryResult
    {
        public string Category { get; set; }
        public string Discid { get; set; }
        public string Artist { get; set; }
        public string Title { get; set; }

        public override string ToString()
        {
            return Artist + " / " + Title;
        }
    }

    public class QueryResultCollection : Collection<QueryResult>
    {
    }

    public class CDEntry
    {
        public string Artist { get; set; }
        public string Album { get; set; }
        public List<string> Tracks { get; } = new List<string>();
    }

    public class FreedbClient
    {
        /// <summary>The entries whose DISCID holds the query string's first token, the disc id.</summary>
        public QueryResultCollection Query(string queryString)
        {
            string sDiscid = queryString.Trim().Split(' ')[0];
            QueryResultCollection results = new QueryResultCollection();
            foreach (KeyValuePair<string, Dictionary<string, string>> entry in ReadEntries())
            {
                if (!HasDiscid(entry.Value, sDiscid))
                    continue;
                string[] title = SplitTitle(entry.Value);
                results.Add(new QueryResult { Category = entry.Key, Discid = sDiscid, Artist = title[0], Title = title[1] });
            }
            return results;
        }

        /// <summary>The artist, album and track titles of the entry that result names; null if gone.</summary>
        public CDEntry Read(QueryResult result)
        {
            foreach (KeyValuePair<string, Dictionary<string, string>> entry in ReadEntries())
            {
                if (entry.Key != result.Category || !HasDiscid(entry.Value, result.Discid))
                    continue;
                string[] title = SplitTitle(entry.Value);
                CDEntry cd = new CDEntry { Artist = title[0], Album = title[1] };
                string sTrack;
                for (int i = 0; entry.Value.TryGetValue("TTITLE" + i, out sTrack); i++)
                    cd.Tracks.Add(sTrack);
                return cd;
            }
            return null;
        }

        /// <summary>
        /// Every entry file under the folder as (category, fields). A field given on several lines
        /// is joined, DISCID lists with commas.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, Dictionary<string, string>>> ReadEntries()
        {
            string sFolder = ConfigurationManager.AppSettings["FreedbFolder"];
            if (string.IsNullOrEmpty(sFolder) || !Directory.Exists(sFolder))
                yield break;

            foreach (string sFile in Directory.GetFiles(sFolder, "*", SearchOption.AllDirectories))
            {
                Dictionary<string, string> fields = new Dictionary<string, string>();
                foreach (string sLine in File.ReadAllLines(sFile))
                {
                    int iPos = sLine.IndexOf('=');
                    if (sLine.StartsWith("#") || iPos <= 0)
                        continue;
                    string sKey = sLine.Substring(0, iPos).Trim();
                    string sValue = sLine.Substring(iPos + 1);
                    string sOld;
                    if (fields.TryGetValue(sKey, out sOld))
                        sValue = sOld + (sKey == "DISCID" ? "," : "") + sValue;
                    fields[sKey] = sValue;
                }
                if (fields.ContainsKey("DISCID"))
                    yield return new KeyValuePair<string, Dictionary<string, string>>(new DirectoryInfo(Path.GetDirectoryName(sFile)).Name, fields);
            }
        }

        private static bool HasDiscid(Dictionary<string, string> fields, string discid)
        {
            foreach (string sId in fields["DISCID"].Split(','))
                if (string.Equals(sId.Trim(), discid, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        /// <summary>DTITLE as { artist, album }; without " / " both are the whole title, as in freedb.</summary>
        private static string[] SplitTitle(Dictionary<string, string> fields)
        {
            string sTitle;
            fields.TryGetValue("DTITLE", out sTitle);
            sTitle = sTitle ?? "";
            int iPos = sTitle.IndexOf(" / ");
            if (iPos < 0)
                return new string[] { sTitle, sTitle };
            return new string[] { sTitle.Substring(0, iPos), sTitle.Substring(iPos + 3) };
        }
    }
}
