/*
 * Holds the rows that the audio tab's file and CD lists bind to. Each AudioFileListItem keeps a
 * track's name, path, format, tag text, cover and check state, and AudioFileList is the observable
 * collection those rows go into. Every setter stores its value and then calls OnPropertyChanged,
 * so a bound column re-reads just that property, while the collection reports adds, removes and
 * clears on its own. The convert tab queues only rows whose IsSelected is true and unchecks each
 * row once its job has ended.
 */
namespace AudioFileListData
{
    /// <summary>
    /// One row of the audio file and audio CD lists. Setters raise PropertyChanged with the
    /// property's own name so bound views refresh, which means the strings must match the property
    /// names exactly.
    /// </summary>
    public class AudioFileListItem : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field of FileName, the display name without extension, which the convert tab
        /// also hands to the encoder with each job.
        /// </summary>
        private string filename;
        private string filelink;
        private string fileformat;
        private string title;
        private string artist;
        private string album;
        private string comment;
        private string coverlink;

        /// <summary>
        /// New rows start unchecked until a tab sets it; only checked rows are queued for
        /// conversion.
        /// </summary>
        private bool isselected;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public AudioFileListItem()
        {
        }

        /// <summary>
        /// Returns the field itself, so FileName must be set before ToString is called; a row with
        /// a null name throws here.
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
        /// <summary>
        /// The file path, or for a CD track the path of its "TrackNN.cda" file, from whose name
        /// the encoder takes the track number.
        /// </summary>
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
        public string MetaComment
        {
            get { return comment; }
            set
            {
                comment = value;
                this.OnPropertyChanged("MetaComment");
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
        /// Raises PropertyChanged only when a handler is attached; with none, a setter just stores
        /// its value and nothing else happens.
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
    /// Adding, removing or clearing rows raises CollectionChanged, which is how the CD list's Clear
    /// and Add calls in the convert tab show up at once.
    /// </summary>
    public class AudioFileList : System.Collections.ObjectModel.ObservableCollection<AudioFileListItem>
    {
        public AudioFileList() : base()
        {
        }
    }
}
