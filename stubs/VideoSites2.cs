// Stand-in for HDX4VideoSites.VideoSites2, the video-portal parsers (an outside library that no
// registry serves). It knows no portal: GetVideoItemResult reads a page's <title> and its
// <video>/<source> addresses, and the searches read the links with an <img> on the search page
// that the App.config setting "VideoSearchUrl" names ({0} portal name, {1} URL-encoded term).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;

namespace HDX4VideoSites.VideoSites2
{
    public class Resolution2
    {
        public int X { get; set; }
        public int Y { get; set; }
    }

    /// <summary>One playable address of a video page.</summary>
    public class Video2
    {
        public string Url { get; set; }
        public string Extension { get; set; }
        public Resolution2 Resolution { get; set; }
        public CookieContainer Cookie { get; set; }
    }

    public class VideoItem2
    {
        public string Title { get; set; }
        public List<Video2> Videos { get; } = new List<Video2>();
    }

    public class VideoItemResult2
    {
        public VideoItem2 VideoItem { get; set; }
    }

    /// <summary>One hit of a search page.</summary>
    public class SearchVideo2
    {
        public string Title { get; set; }
        public string Duration { get; set; } = "";
        public string Views { get; set; } = "";
        public bool IsHQ { get; set; }
        public string ThumbnailUrl { get; set; }
        public string VideoPageURL { get; set; }
        public string EmbeddedCode { get; set; } = "";
    }

    public class VideoSearchResult2
    {
        public List<SearchVideo2> Videos { get; } = new List<SearchVideo2>();
    }

    public class VideoSearchByTypeResult2
    {
        /// <summary>One result per portal, keyed by the portal name.</summary>
        public Dictionary<string, VideoSearchResult2> Results { get; } = new Dictionary<string, VideoSearchResult2>();
    }

    public class PortalType2
    {
        public PortalType2(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class UserCredentials2
    {
        public string Mail { get; set; }
        public string Password { get; set; }
    }

    public class Parser2
    {
        public UserCredentials2 UserCredentials { get; } = new UserCredentials2();
    }

    /// <summary>One parser per name, shared by every core of the process.</summary>
    public class ParserInstanceManager2
    {
        private static readonly Dictionary<string, Parser2> parsers = new Dictionary<string, Parser2>();

        public Parser2 this[string name]
        {
            get
            {
                lock (parsers)
                {
                    Parser2 parser;
                    if (!parsers.TryGetValue(name, out parser))
                    {
                        parser = new Parser2();
                        parsers[name] = parser;
                    }
                    return parser;
                }
            }
        }
    }

    public class VideoSites2Core
    {
        // Search pages are read as pages of this many hits; SearchVideosByType counts in pages.
        private const int iResultsPerPage = 10;

        private CookieContainer cookies = new CookieContainer();

        /// <param name="flag">The callers pass false; the stand-in has no use for it.</param>
        public VideoSites2Core(bool flag)
        {
        }

        public ParserInstanceManager2 ParserInstanceManager { get; } = new ParserInstanceManager2();

        /// <summary>Prepares the core: starts a new cookie session for its page requests.</summary>
        public void Init()
        {
            cookies = new CookieContainer();
        }

        public VideoItemResult2 GetVideoItemResult(string url)
        {
            VideoItem2 item = new VideoItem2();
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = cookies;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                Uri pageUri = response.ResponseUri;
                string sType = response.ContentType ?? "";
                // A media answer is itself the one video.
                if (sType.StartsWith("video/", StringComparison.OrdinalIgnoreCase) || sType.StartsWith("audio/", StringComparison.OrdinalIgnoreCase))
                {
                    item.Title = Path.GetFileNameWithoutExtension(pageUri.AbsolutePath);
                    item.Videos.Add(NewVideo(pageUri, ""));
                }
                else
                {
                    string sPage;
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        sPage = reader.ReadToEnd();
                    Match title = Regex.Match(sPage, @"<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    item.Title = title.Success ? Regex.Replace(HttpUtility.HtmlDecode(title.Groups[1].Value), @"\s+", " ").Trim() : "";
                    foreach (Match tag in Regex.Matches(sPage, @"<(video|source)\b[^>]*>", RegexOptions.IgnoreCase))
                    {
                        string sSrc = GetAttribute(tag.Value, "src");
                        if (sSrc != null)
                            item.Videos.Add(NewVideo(new Uri(pageUri, sSrc), tag.Value));
                    }
                }
            }
            return new VideoItemResult2 { VideoItem = item };
        }

        public VideoSearchResult2 SearchVideosByPortal(string portalName, string term, int count, bool hd)
        {
            VideoSearchResult2 result = new VideoSearchResult2();
            string sFormat = ConfigurationManager.AppSettings["VideoSearchUrl"];
            if (string.IsNullOrEmpty(sFormat))
                return result;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format(sFormat, portalName, HttpUtility.UrlEncode(term)));
            request.CookieContainer = cookies;
            string sPage;
            Uri pageUri;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                pageUri = response.ResponseUri;
                sPage = reader.ReadToEnd();
            }

            // Every link that holds an image is one hit.
            foreach (Match link in Regex.Matches(sPage, @"<a\b([^>]*)>(.*?)</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
            {
                if (result.Videos.Count >= count)
                    break;
                Match img = Regex.Match(link.Groups[2].Value, @"<img\b[^>]*>", RegexOptions.IgnoreCase);
                string sHref = GetAttribute(link.Groups[1].Value, "href");
                if (!img.Success || sHref == null)
                    continue;
                string sThumb = GetAttribute(img.Value, "src");
                SearchVideo2 video = new SearchVideo2();
                video.VideoPageURL = new Uri(pageUri, sHref).AbsoluteUri;
                video.ThumbnailUrl = (sThumb != null) ? new Uri(pageUri, sThumb).AbsoluteUri : "";
                video.Title = GetAttribute(img.Value, "alt") ?? "";
                result.Videos.Add(video);
            }
            return result;
        }

        public VideoSearchByTypeResult2 SearchVideosByType(string term, int pages, bool hd, PortalType2[] portals)
        {
            VideoSearchByTypeResult2 result = new VideoSearchByTypeResult2();
            foreach (PortalType2 portal in portals)
                result.Results[portal.Name] = SearchVideosByPortal(portal.Name, term, pages * iResultsPerPage, hd);
            return result;
        }

        private Video2 NewVideo(Uri address, string tag)
        {
            int iWidth, iHeight;
            int.TryParse(GetAttribute(tag, "width"), out iWidth);
            int.TryParse(GetAttribute(tag, "height"), out iHeight);

            Video2 video = new Video2();
            video.Url = address.AbsoluteUri;
            video.Extension = Path.GetExtension(address.AbsolutePath);
            video.Resolution = new Resolution2 { X = iWidth, Y = iHeight };
            video.Cookie = cookies;
            return video;
        }

        /// <summary>The HTML-decoded value of an attribute in a tag's text, or null.</summary>
        private static string GetAttribute(string tag, string name)
        {
            Match m = Regex.Match(tag, @"(?<![\w-])" + name + @"\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))", RegexOptions.IgnoreCase);
            if (!m.Success)
                return null;
            return HttpUtility.HtmlDecode(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value);
        }
    }
}
