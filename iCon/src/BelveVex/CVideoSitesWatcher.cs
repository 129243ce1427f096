/*
 * Keeps a pair of on/off switches for each video portal, one for searching and one for
 * downloading, and answers whether a named portal allows either. Both query methods lower-case the
 * given name and test it against the same ordered list of substrings, so the first match decides
 * which switch is read. A name that matches none is reported as neither searchable nor
 * downloadable. All switches start as true, and each portal also carries a fixDate field set when
 * the instance is created, which this class never reads.
 */
using System;


using System.Windows;
using System.Windows.Controls;

namespace BelveVex
{
    public class CVideoSitesWatcher
    {
        /// <summary>
        /// Every portal has the same three public fields, and any caller may set them directly.
        /// They are read only by the two lookup methods below.
        /// </summary>
        public bool search_BlipTV =  true;
        public bool load_BlipTV = true;
        /// <summary>
        /// A field initializer runs per instance, so each fixDate holds the moment this object was
        /// constructed, not a fixed constant.
        /// </summary>
        public DateTime fixDate_BlipTV = DateTime.Now;

        public bool search_Clipfish = true;
        public bool load_Clipfish = true;
        public DateTime fixDate_Clipfish = DateTime.Now;

        public bool search_Dailymotion = true;
        public bool load_Dailymotion = true;
        public DateTime fixDate_DailyMotion = DateTime.Now;

        public bool search_GoogleVideo = true;
        public bool load_GoogleVideo = true;
        public DateTime fixDate_GoogleVideo = DateTime.Now;

        public bool search_iFilm = true;
        public bool load_iFilm = true;
        public DateTime fixDate_iFilm = DateTime.Now;

        public bool search_Metacafe = true;
        public bool load_Metacafe = true;
        public DateTime fixDate_Metacafe = DateTime.Now;

        public bool search_MySpace = true;
        public bool load_MySpace = true;
        public DateTime fixDate_MySpace = DateTime.Now;

        public bool search_Vimeo = true;
        public bool load_Vimeo = true;
        public DateTime fixDate_Vimeo = DateTime.Now;

        public bool search_MyVideo = true;
        public bool load_MyVideo = true;
        public DateTime fixDate_MyVideo = DateTime.Now;

        public bool search_NicoVideo = true;
        public bool load_NicoVideo = true;
        public DateTime fixDate_NicoVideo = DateTime.Now;

        public bool search_Sevenload = true;
        public bool load_Sevenload = true;
        public DateTime fixDate_Sevenload = DateTime.Now;

        public bool search_Yahoo = true;
        public bool load_Yahoo = true;
        public DateTime fixDate_Yahoo = DateTime.Now;

        public bool search_YouTube = true;
        public bool load_YouTube = true;
        public DateTime fixDate_YouTube = DateTime.Now;

        public bool search_MT = true;
        public bool load_MT = true;
        public DateTime fixDate_MT = DateTime.Now;

        /// <summary>
        /// Walks an if/else chain of substring tests and returns the search switch of the first
        /// portal whose key occurs in the name. For example "Spike.com" becomes "spike.com", misses
        /// the earlier keys, matches "spike" and returns search_iFilm.
        /// </summary>
        public bool IsPortalSearchable(string portalname)
        {
            // ToLower uses the current culture. A null name throws NullReferenceException here
            // before any test runs.
            string lowerName = portalname.ToLower();
            if (lowerName.Contains("blip"))
            {
                return search_BlipTV;
            }
            else if (lowerName.Contains("clipfish"))
            {
                return search_Clipfish;
            }
            else if (lowerName.Contains("dailymotion"))
            {
                return search_Dailymotion;
            }
            else if (lowerName.Contains("google"))
            {
                return search_GoogleVideo;
            }
            else if (lowerName.Contains("ifilm") || lowerName.Contains("spike"))
            {
                return search_iFilm;
            }
            else if (lowerName.Contains("metacafe"))
            {
                return search_Metacafe;
            }
            else if (lowerName.Contains("myspace"))
            {
                return search_MySpace;
            }
            else if (lowerName.Contains("vimeo"))
            {
                return search_Vimeo;
            }
            else if (lowerName.Contains("myvideo"))
            {
                return search_MyVideo;
            }
            else if (lowerName.Contains("nico"))
            {
                return search_NicoVideo;
            }
            else if (lowerName.Contains("sevenload"))
            {
                return search_Sevenload;
            }
            else if (lowerName.Contains("yahoo"))
            {
                return search_Yahoo;
            }
            else if (lowerName.Contains("youtube"))
            {
                return search_YouTube;
            }
            else if (lowerName.Contains("mediathek"))
            {
                return search_MT;
            }
            // An unknown portal, or an empty name, is treated as not searchable.
            return false;
        }

        /// <summary>
        /// Uses the same keys in the same order as IsPortalSearchable but reads the load_ switches.
        /// A new portal has to be added to both chains, or the two answers will disagree.
        /// </summary>
        public bool IsPortalDownloadable(string portalname)
        {
            string lowerName = portalname.ToLower();
            if (lowerName.Contains("blip"))
            {
                return load_BlipTV;
            }
            else if (lowerName.Contains("clipfish"))
            {
                return load_Clipfish;
            }
            else if (lowerName.Contains("dailymotion"))
            {
                return load_Dailymotion;
            }
            else if (lowerName.Contains("google"))
            {
                return load_GoogleVideo;
            }
            else if (lowerName.Contains("ifilm") || lowerName.Contains("spike"))
            {
                return load_iFilm;
            }
            else if (lowerName.Contains("metacafe"))
            {
                return load_Metacafe;
            }
            else if (lowerName.Contains("myspace"))
            {
                return load_MySpace;
            }
            else if (lowerName.Contains("vimeo"))
            {
                return load_Vimeo;
            }
            else if (lowerName.Contains("myvideo"))
            {
                return load_MyVideo;
            }
            else if (lowerName.Contains("nico"))
            {
                return load_NicoVideo;
            }
            else if (lowerName.Contains("sevenload"))
            {
                return load_Sevenload;
            }
            else if (lowerName.Contains("yahoo"))
            {
                return load_Yahoo;
            }
            else if (lowerName.Contains("youtube"))
            {
                return load_YouTube;
            }
            else if (lowerName.Contains("mediathek"))
            {
                return load_MT;
            }
            // An unknown portal is treated as not downloadable.
            return false;
        }
    }
}
