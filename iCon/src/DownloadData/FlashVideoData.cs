/*
 * Holds the details and download state of one video in FlashVideo, and keeps many of them in
 * FlashVideoData, a list that raises collection-change events when items are added or removed.
 * Most FlashVideo setters store the value and then call OnPropertyChanged with the property's
 * name, so a view bound to an item can refresh that field. IsDownloading and IsDownloaded only
 * store their value. Setters fire even when the new value equals the old one, and no property
 * checks ranges or null.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net;

namespace DownloadData
{
    /// <summary>
    /// 视频数据操作类
    /// </summary>
    public class FlashVideo : INotifyPropertyChanged
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public FlashVideo() { }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="name">视频名称</param>
        /// <param name="url">视频链接</param>
        public FlashVideo(string name, string url)
        {
            // Fields are set directly rather than through FileName and FileLink, so no
            // PropertyChanged is raised here; no handler can be attached yet in any case.
            this.filename = name;
            this.filelink = url;
        }

        //定义字段
        private string filename;
        private string filelink;
        private string inputurl;
        private string fileextension;
        private string fileformat;
        private string detailportal;
        private string detailduration;
        private string detailviews;
        private string detailrating;
        private string portallogo;
        private bool addtovideo;
        private bool addtoaudio;
        private bool isselected;
        private bool isdownloaded;
        private bool isdownloading;
        private double progressvalue;
        private string status;
        /// <summary>
        /// Cookie stores the reference passed in, so the container is shared with whoever assigned
        /// it.
        /// </summary>
        private CookieContainer cookie;

        public override string ToString()
        {
            // Throws NullReferenceException when the name was never set, as after the
            // parameterless constructor.
            return this.filename.ToString();
        }

        /// <summary>
        /// 视频名称
        /// </summary>
        public string FileName
        {
            set { this.filename = value; this.OnPropertyChanged("FileName"); }
            get { return this.filename; }
        }

        /// <summary>
        /// 地址链接
        /// </summary>
        public string FileLink
        {
            set { this.filelink = value; this.OnPropertyChanged("FileLink"); }
            get { return this.filelink; }
        }

        /// <summary>
        /// 文件扩展名
        /// </summary>
        public string FileExt
        {
            set { this.fileextension = value; this.OnPropertyChanged("FileExt"); }
            get { return this.fileextension; }
        }

        /// <summary>
        /// 视频格式
        /// </summary>
        public string FileFormat
        {
            set { this.fileformat = value; this.OnPropertyChanged("FileFormat"); }
            get { return this.fileformat; }
        }

        /// <summary>
        /// 输入地址链接
        /// </summary>
        public string InputUrl
        {
            set { this.inputurl = value; this.OnPropertyChanged("InputUrl"); }
            get { return this.inputurl; }
        }

        /// <summary>
        /// 视频源Logo
        /// </summary>
        public string PortalLogo
        {
            set { this.portallogo = value; this.OnPropertyChanged("PortalLogo"); }
            get { return this.portallogo; }
        }

        /// <summary>
        /// 源Url的cookie
        /// </summary>
        public CookieContainer Cookie
        {
            set { this.cookie = value; this.OnPropertyChanged("Cookie"); }
            get { return this.cookie; }
        }

        /// <summary>
        /// 视频详情门户
        /// </summary>
        public string DetailPortal
        {
            set { this.detailportal = value; this.OnPropertyChanged("DetailPortal"); }
            get { return this.detailportal; }
        }

        /// <summary>
        /// 视频播放时长
        /// </summary>
        public string DetailDuration
        {
            set { this.detailduration = value; this.OnPropertyChanged("DetailDuration"); } 
            get { return this.detailduration; }
        }

        /// <summary>
        /// 视频播放次数
        /// </summary>
        public string DetailViews
        {
            set { this.detailviews = value; this.OnPropertyChanged("DetailViews"); } 
            get { return this.detailviews; }
        }

        /// <summary>
        /// 视频评分
        /// </summary>
        public string DetailRating
        {
            set { this.detailrating = value; this.OnPropertyChanged("DetailRating"); } 
            get { return this.detailrating; }
        }

        /// <summary>
        /// 是否被选择
        /// </summary>
        public bool IsSelected
        {
            set { this.isselected = value; this.OnPropertyChanged("IsSelected"); } 
            get { return this.isselected; }
        }

        /// <summary>
        /// 是否需要合并到视频文件里
        /// </summary>
        public bool AddToVideo
        {
            set { this.addtovideo = value; this.OnPropertyChanged("AddToVideo"); } 
            get { return this.addtovideo; }
        }

        /// <summary>
        /// 是否合并到音频文件
        /// </summary>
        public bool AddToAudio
        {
            set { this.addtoaudio = value; this.OnPropertyChanged("AddToAudio"); } 
            get { return this.addtoaudio; }
        }

        /// <summary>
        /// 是否下载中
        /// </summary>
        public bool IsDownloading
        {
            // Unlike most setters, this one raises no PropertyChanged, so a bound view is not told
            // when the flag changes; the same holds for IsDownloaded.
            set { this.isdownloading = value;  } 
            get { return this.isdownloading; }
        }

        /// <summary>
        /// 是否下载完成
        /// </summary>
        public bool IsDownloaded
        {
            set { this.isdownloaded = value;  } 
            get { return this.isdownloaded; }
        }

        /// <summary>
        /// 进度条百分比
        /// </summary>
        public double ProgressValue
        {
            // Stored as given; nothing here limits the value to a percent range such as 0 to 100.
            set { this.progressvalue = value; this.OnPropertyChanged("ProgressValue"); } 
            get { return this.progressvalue; }
        }

        /// <summary>
        /// 下载状态
        /// </summary>
        public string Status
        {
            set { this.status = value; this.OnPropertyChanged("Status"); } 
            get { return this.status; }
        }

        /// <summary>
        /// Raised by OnPropertyChanged after each notifying setter stores its value; subscribers
        /// receive this item as the sender.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 属性改变触发事件
        /// </summary>
        /// <param name="info">属性名称</param>
        protected void OnPropertyChanged(string info)
        {
            // The handler is copied to a local first so the null check and the call use the same
            // delegate, even if another thread removes the last subscriber in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                // The name passed in must match the property's name exactly, since listeners such
                // as data bindings use it to tell which property changed.
                handler(this, new PropertyChangedEventArgs(info));
            }
        }


    }

    /// <summary>
    /// Adding, removing or replacing items raises CollectionChanged through ObservableCollection;
    /// changes inside an item are reported only by that item's own PropertyChanged.
    /// </summary>
    public class FlashVideoData:ObservableCollection<FlashVideo>
    {
        /// <summary>
        /// Starts as an empty list.
        /// </summary>
        public FlashVideoData() { }


    }






}
