/*
 * Provides the row type and list type for a bindable list of photo files. Each item stores display
 * strings (name, link, format, size, resolution, dates, software, camera) plus a byte size,
 * selection and progress state, and most setters raise PropertyChanged so bound views refresh.
 * PhotoFileList is an ObservableCollection of these items, which also signals when rows are added
 * or removed. The two sorts of notification together keep a bound list view current.
 */
namespace PhotoFileListData
{
    public class PhotoFileListItem : System.ComponentModel.INotifyPropertyChanged
    {
        private string filename;
        private string filelink;
        private string fileformat;
        private string fileDatePhotoMade;
        private string fileDateLastChanged;
        private string sfilesize;
        private long fileSizeInBytes;
        private string fileresolution;
        private string fileSoftware;
        private string fileCamera;

        /// <summary>
        /// This flag and isconverted are plain state. Their setters raise no change notification.
        /// </summary>
        private bool bExifInfoLoaded;
        private bool isselected;
        private bool isconverted;
        private double progressvalue;

        /// <summary>
        /// Raised by OnPropertyChanged with the name of the property that was set. It stays null
        /// until a binding or handler subscribes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public PhotoFileListItem()
        {
        }

        /// <summary>
        /// Returns the file name, so a list showing items without a template displays the name. It
        /// throws NullReferenceException while FileName is still null.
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
                // The string passed must equal the property name exactly, or bindings on FileName
                // will not refresh.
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
        /// <summary>
        /// FileSize is display text, separate from FileSizeInBytes. Setting one does not update the
        /// other.
        /// </summary>
        public string FileSize
        {
            get { return sfilesize; }
            set
            {
                sfilesize = value;
                this.OnPropertyChanged("FileSize");
            }
        }
        public long FileSizeInBytes
        {
            get { return fileSizeInBytes; }
            set
            {
                fileSizeInBytes = value;
                this.OnPropertyChanged("FileSizeInBytes");
            }
        }
        public string FileResolution
        {
            get { return fileresolution; }
            set
            {
                fileresolution = value;
                this.OnPropertyChanged("FileResolution");
            }
        }
        /// <summary>
        /// Stored in fileDatePhotoMade, and the event is raised as "FileCaptureDate", the property
        /// name that bindings use.
        /// </summary>
        public string FileCaptureDate
        {
            get { return fileDatePhotoMade; }
            set
            {
                fileDatePhotoMade = value;
                this.OnPropertyChanged("FileCaptureDate");
            }
        }
        public string FileDateLastChanged
        {
            get { return fileDateLastChanged; }
            set
            {
                fileDateLastChanged = value;
                this.OnPropertyChanged("FileDateLastChanged");
            }
        }
        public string FileSoftware
        {
            get { return fileSoftware; }
            set
            {
                fileSoftware = value;
                this.OnPropertyChanged("FileSoftware");
            }
        }
        public string FileCamera
        {
            get { return fileCamera; }
            set
            {
                fileCamera = value;
                this.OnPropertyChanged("FileCamera");
            }
        }

        /// <summary>
        /// Raises no PropertyChanged, so a view bound to ExifLoaded does not update when it
        /// changes.
        /// </summary>
        public bool ExifLoaded
        {
            get { return bExifInfoLoaded; }
            set
            {
                bExifInfoLoaded = value;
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
        /// Like ExifLoaded, a change here is not announced to bindings.
        /// </summary>
        public bool IsConverted
        {
            get { return isconverted; }
            set
            {
                isconverted = value;
            }
        }
        /// <summary>
        /// Raises PropertyChanged on every set, so a bound progress bar redraws for each new value
        /// even when the value is unchanged.
        /// </summary>
        public double ProgressValue
        {
            get { return progressvalue; }
            set
            {
                progressvalue = value;
                this.OnPropertyChanged("ProgressValue");
            }
        }

        /// <summary>
        /// The null check means setting a property while nobody listens does nothing beyond storing
        /// the value.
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
    /// Adds nothing to ObservableCollection, which already raises CollectionChanged when items are
    /// added or removed.
    /// </summary>
    public class PhotoFileList : System.Collections.ObjectModel.ObservableCollection<PhotoFileListItem>
    {
        public PhotoFileList() : base()
        {
        }
    }
}
