/*
 * Holds the rows of a DVD or file conversion list for WPF binding. VideoDVDListItem stores one
 * row: file details, the DVD title, chapter and start time, the language and subpicture choices,
 * metadata tags, a cover link and cut settings. VideoDVDList is an observable collection of those
 * rows. Views learn of a change in two ways: the collection raises an event when rows are added or
 * removed, and each item raises PropertyChanged for edits through its notifying setters. No setter
 * validates its value; whatever the caller assigns is stored as given.
 */
using System;
using System.Collections;
using System.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace VideoDVDListData
{
    /// <summary>
    /// One DVD title or file row with track, chapter, language and cut settings. Most setters raise
    /// PropertyChanged. FileBitrate, lDuration, FileScreensize, FileFramerate, the cut positions,
    /// IsConverted and the list properties do not, so bound views won't see those changes.
    /// </summary>
    public class VideoDVDListItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until FileName is set; ToString turns that null into an empty string.
        /// </summary>
        private string filename = null;
        private string filelink = null;
        private string fileduration = null;
        /// <summary>
        /// Backs the lDuration property, which changes it without raising PropertyChanged.
        /// </summary>
        private Int64  lfileduration = 0;
        private string bitrate = null;
        private string screensize = null;
        private string framerate = null;

        private string node = null;

        private bool isselected = false;
        private bool isconverted = false;
        /// <summary>
        /// The metadata tags and the cover link all start null, and none is filled from the file
        /// here.
        /// </summary>
        private string title = null;
        private string artist = null;
        private string album = null;
        private string comment = null;
        private string track = null;
        private string year = null;
        private string coverlink = null;

        /// <summary>
        /// Starts as "-", unlike the other strings, which start null.
        /// </summary>
        string cutstring = "-";
        /// <summary>
        /// Both cut positions start at 0.0, and their setters accept any double without comparing
        /// start with stop.
        /// </summary>
        double cutStartPosition = 0.0;
        double cutStopPosition = 0.0;

        /// <summary>
        /// Both selection indexes default to 0, the first entry.
        /// </summary>
        private Int32 sellangindex   = 0;
        private Int32 selsubpindex   = 0;
        /// <summary>
        /// The title, chapter count and chapter all start at 0 until a caller assigns them.
        /// </summary>
        private Int32 ititle = 0;
        private Int32 inumberofchapters = 0;
        private Int32 ichapter = 0;
        private Int64 lstarttime = 0;
        private Int64 lduration = 0;
        /// <summary>
        /// Each list starts empty; it is null only if a setter assigns null.
        /// </summary>
        ArrayList colLanguages    = new ArrayList();
        /// <summary>
        /// The four lists are separate objects, and nothing in this class keeps their lengths in
        /// step.
        /// </summary>
        ArrayList colLanguageIDs  = new ArrayList();
        ArrayList colSubpictures   = new ArrayList();
        ArrayList colSubpictureIDs = new ArrayList();

        /// <summary>
        /// New rows start visible, so every added item is shown until a caller collapses or hides
        /// it.
        /// </summary>
        private Visibility visiblestate = Visibility.Visible;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The constructor sets nothing further, so a new item has only the field defaults above.
        /// </summary>
        public VideoDVDListItem()
        {
        }

        public override string ToString()
        {
            // The ?? operator makes a row with no FileName yet print as an empty string instead of
            // returning null.
            return filename ?? String.Empty;
        }

        #region Public Properties
        /// <summary>
        /// A bound view can hide the row through this while the item stays in the list.
        /// </summary>
        public Visibility Visibility
        {
            get { return this.visiblestate; }
            set
            {
                // Each notifying setter raises PropertyChanged on every assignment, even when the
                // new value equals the old one.
                this.visiblestate = value;
                OnPropertyChanged("Visibility");
            }
        }

        public string FileName
        {
            get { return this.filename; }
            set
            {
                this.filename = value;
                OnPropertyChanged("FileName");
            }
        }

        public string FileLink
        {
            get { return this.filelink; }
            set
            {
                this.filelink = value;
                OnPropertyChanged("FileLink");
            }
        }

        public string FileDuration
        {
            get { return this.fileduration; }
            set
            {
                this.fileduration = value;
                OnPropertyChanged("FileDuration");
            }
        }

        public string FileBitrate
        {
            get { return this.bitrate; }
            set
            {
                this.bitrate = value;
            }
        }
        /// <summary>
        /// Backed by lfileduration, not by the lduration field.
        /// </summary>
        public Int64 lDuration
        {
            get { return this.lfileduration; }
            set
            {
                this.lfileduration = value;
            }
        }

        public string FileScreensize
        {
            get { return this.screensize; }
            set
            {
                this.screensize = value;
            }
        }

        public string FileFramerate
        {
            get { return this.framerate; }
            set
            {
                this.framerate = value;
            }
        }

        /// <summary>
        /// Setting the cut positions does not update CutString; that text is set separately.
        /// </summary>
        public double dCutStartPosition
        {
            get { return this.cutStartPosition; }
            set { this.cutStartPosition = value; }
        }

        public double dCutStopPosition
        {
            get { return this.cutStopPosition; }
            set { this.cutStopPosition = value; }
        }

        public string CutString
        {
            get { return this.cutstring; }
            set
            {
                this.cutstring = value;
                OnPropertyChanged("CutString");
            }
        }

        public string TitleNode
        {
            get { return this.node; }
            set
            {
                this.node = value;
                OnPropertyChanged("TitleNode");
            }
        }

        /// <summary>
        /// The title number is stored as given and is not checked against any list or count.
        /// </summary>
        public Int32 iTitle
        {
            get { return this.ititle; }
            set { 
                this.ititle = value; 
                OnPropertyChanged("iTitle");
            } 
        }

        public Int32 iNumberOfChapters
        {
            get { return this.inumberofchapters; }
            set { 
                this.inumberofchapters = value;
                OnPropertyChanged("iNumberOfChapters");
            } 
        }

        /// <summary>
        /// iChapter is not checked against iNumberOfChapters, so a chapter beyond the count or
        /// below zero is kept.
        /// </summary>
        public Int32 iChapter
        {
            get { return this.ichapter; }
            set { 
                this.ichapter = value;
                OnPropertyChanged("iChapter");
            } 
        }

        /// <summary>
        /// The selection indexes are not checked against the counts of ColLanguages or
        /// ColSubpictures, so a stale index can point past a list's end.
        /// </summary>
        public Int32 iSelectedLanguage
        {
            get { return this.sellangindex; }
            set
            {
                this.sellangindex = value;
                OnPropertyChanged("iSelectedLanguage");
            }
        }

        public Int32 iSelectedSubpicture
        {
            get { return this.selsubpindex; }
            set
            {
                this.selsubpindex = value;
                OnPropertyChanged("iSelectedSubpicture");
            }
        }

        public Int64 lStartTime
        {
            get { return this.lstarttime; }
            set
            {
                this.lstarttime = value;
                OnPropertyChanged("lStartTime");
            }
        }

        public bool IsSelected
        {
            get { return this.isselected; }
            set
            {
                this.isselected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsConverted
        {
            get { return this.isconverted; }
            set
            {
                this.isconverted = value;
            }
        }

        public string MetaTitle
        {
            get { return this.title; }
            set
            {
                this.title = value;
                OnPropertyChanged("MetaTitle");
            }
        }

        public string MetaArtist
        {
            get { return this.artist; }
            set
            {
                this.artist = value;
                OnPropertyChanged("MetaArtist");
            }
        }

        public string MetaAlbum
        {
            get { return this.album; }
            set
            {
                this.album = value;
                OnPropertyChanged("MetaAlbum");
            }
        }

        public string MetaComment
        {
            get { return this.comment; }
            set
            {
                this.comment = value;
                OnPropertyChanged("MetaComment");
            }
        }

        public string MetaTrack
        {
            get { return this.track; }
            set
            {
                this.track = value;
                OnPropertyChanged("MetaTrack");
            }
        }

        public string MetaYear
        {
            get { return this.year; }
            set
            {
                this.year = value;
                OnPropertyChanged("MetaYear");
            }
        }

        public string CoverLink
        {
            get { return this.coverlink; }
            set
            {
                this.coverlink = value;
                OnPropertyChanged("CoverLink");
            }
        }

        /// <summary>
        /// Returns the live list. ArrayList raises no change events, so additions are not seen by
        /// bindings.
        /// </summary>
        public ArrayList ColLanguages
        {
          get { return colLanguages; }
          // The setter stores the caller's reference rather than a copy, so later changes made
          // through either reference appear in both.
          set { colLanguages = value; }
        }

        public ArrayList ColSubpictures
        {
            get { return colSubpictures; }
            set { colSubpictures = value; }
        }

        public ArrayList ColLanguageIDs
        {
            get { return colLanguageIDs; }
            set { colLanguageIDs = value; }
        }

        public ArrayList ColSubpictureIDs
        {
            get { return colSubpictureIDs; }
            set { colSubpictureIDs = value; }
        }
        #endregion

        /// <summary>
        /// The name must match the property name exactly, since bindings match on this string.
        /// </summary>
        protected void OnPropertyChanged(string info)
        {
            // With no subscribers the event is null, so the call does nothing rather than
            // throwing.
            if (PropertyChanged != null)
            {
                // The item itself is passed as the sender, so a handler can tell which row
                // changed.
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

    }

    /// <summary>
    /// Adding or removing items raises CollectionChanged; changes inside an item arrive only
    /// through its own PropertyChanged.
    /// </summary>
    public class VideoDVDList : ObservableCollection<VideoDVDListItem>
    {
        /// <summary>
        /// The list starts empty; rows are added through the inherited collection methods, which
        /// raise CollectionChanged.
        /// </summary>
        public VideoDVDList() : base() { }
    }
}
