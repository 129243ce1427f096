/*
 * Holds the rows of the video file list. VideoFileListItem keeps a clip's name, path, format,
 * technical details, tag text, cover, check state and cut range, and VideoFileList is the
 * observable collection the rows are added to. Each string and bool setter stores its value and
 * then raises PropertyChanged with its own property name, so a bound column re-reads only that
 * value. The two cut positions are plain properties read by whoever queues the job, so changing
 * them never updates the view.
 */
namespace VideoFileListData
{
    /// <summary>
    /// One row of the video file list. Setters raise PropertyChanged with the property's own name
    /// so bound views refresh; the cut positions, as on VideoDVDListItem, raise nothing.
    /// Duration, bitrate, screen size and frame rate stay null: nothing reads them from the file.
    /// </summary>
    public class VideoFileListItem : System.ComponentModel.INotifyPropertyChanged
    {
        private string filename;
        private string filelink;
        private string fileformat;
        /// <summary>
        /// Duration, screen size, bitrate and frame rate are kept as text: whatever string is set
        /// is shown as it stands, with no parsing or units added.
        /// </summary>
        private string fileduration;
        private string screensize;
        private string bitrate;
        private string framerate;
        private string title;
        private string artist;
        private string album;
        /// <summary>
        /// Track and year are strings too, so a value such as "07" keeps its leading zero.
        /// </summary>
        private string track;
        private string year;
        private string coverlink;

        private bool isselected;
        /// <summary>
        /// Both start at 0.0, the no-cut state; the property setters take any double without
        /// checking it.
        /// </summary>
        private double cutStartPosition = 0.0;
        private double cutStopPosition = 0.0;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public VideoFileListItem()
        {
        }

        /// <summary>
        /// Returns the field itself, so FileName must be set before ToString is called; a null name
        /// throws here.
        /// </summary>
        public override string ToString()
        {
            return filename.ToString();
        }

        public string FileName
        {
            get { return filename; }
            set
            {
                filename = value;
                this.OnPropertyChanged("FileName");
            }
        }
        public string FileLink
        {
            get { return filelink; }
            set
            {
                filelink = value;
                this.OnPropertyChanged("FileLink");
            }
        }
        public string FileFormat
        {
            get { return fileformat; }
            set
            {
                fileformat = value;
                this.OnPropertyChanged("FileFormat");
            }
        }
        public string FileDuration
        {
            get { return fileduration; }
            set
            {
                fileduration = value;
                this.OnPropertyChanged("FileDuration");
            }
        }
        public string FileScreensize
        {
            get { return screensize; }
            set
            {
                screensize = value;
                this.OnPropertyChanged("FileScreensize");
            }
        }
        public string FileBitrate
        {
            get { return bitrate; }
            set
            {
                bitrate = value;
                this.OnPropertyChanged("FileBitrate");
            }
        }
        public string FileFramerate
        {
            get { return framerate; }
            set
            {
                framerate = value;
                this.OnPropertyChanged("FileFramerate");
            }
        }
        public string MetaTitle
        {
            get { return title; }
            set
            {
                title = value;
                this.OnPropertyChanged("MetaTitle");
            }
        }
        public string MetaArtist
        {
            get { return artist; }
            set
            {
                artist = value;
                this.OnPropertyChanged("MetaArtist");
            }
        }
        public string MetaAlbum
        {
            get { return album; }
            set
            {
                album = value;
                this.OnPropertyChanged("MetaAlbum");
            }
        }
        public string MetaTrack
        {
            get { return track; }
            set
            {
                track = value;
                this.OnPropertyChanged("MetaTrack");
            }
        }
        public string MetaYear
        {
            get { return year; }
            set
            {
                year = value;
                this.OnPropertyChanged("MetaYear");
            }
        }
        public string CoverLink
        {
            get { return coverlink; }
            set
            {
                coverlink = value;
                this.OnPropertyChanged("CoverLink");
            }
        }
        public bool IsSelected
        {
            get { return isselected; }
            set
            {
                isselected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// A stop of 0 (the default) converts the whole file; BatchEncoder uses the range only
        /// when it has a positive stop past the start.
        /// </summary>
        public double dCutStartPosition
        {
            get { return cutStartPosition; }
            set { cutStartPosition = value; }
        }
        /// <summary>
        /// Nothing ties the stop to the start: a stop at or below the start is stored as given, and
        /// the check against the start is left to the caller.
        /// </summary>
        public double dCutStopPosition
        {
            get { return cutStopPosition; }
            set { cutStopPosition = value; }
        }

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; with none the setters just store
        /// their values.
        /// </summary>
        protected void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }
    }

    /// <summary>
    /// An ObservableCollection, so adding or removing rows updates the bound list.
    /// </summary>
    public class VideoFileList : System.Collections.ObjectModel.ObservableCollection<VideoFileListItem>
    {
        /// <summary>
        /// Starts empty; each row added later raises CollectionChanged, so the bound list shows it
        /// at once.
        /// </summary>
        public VideoFileList() : base()
        {
        }
    }
}
