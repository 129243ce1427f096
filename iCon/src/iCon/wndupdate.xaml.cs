/*
 * Runs the update dialog: it reports whether an update URL was supplied and, on request, downloads
 * the installer to the temp folder. The constructor chooses the shown message and buttons from the
 * URL and from text in iCon.xml. The Download button starts an asynchronous WebClient download,
 * whose progress and completion callbacks update the window. Cancel, Close and the Closing handler
 * share the bCanceled flag with the completion callback, which then either passes the installer
 * path to the main window or clears it. MyWebClient puts FTP requests into active mode and leaves
 * HTTP requests as the base client builds them.
 */
namespace iCon
{
    using System;
    using System.IO;
    using System.Net;
    using System.Xml;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using System.Windows.Controls;

    /// <summary>
    /// wndUpdate.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class wndUpdate : Window
    {
        /// <summary>
        /// Receives the installer path, or null, once the download ends.
        /// </summary>
        Window1 mainWindow;
        MyWebClient downloadClient;
        string m_sUpdateUrl = null;
        bool bCanceled = false;
        /// <summary>
        /// Fixed target file; a repeated download overwrites the same path.
        /// </summary>
        string sTempUpdatePath = null;

        public wndUpdate(string sUpdateUrl)
        {
            InitializeComponent();
            
            mainWindow = (Application.Current.MainWindow as Window1);
            Owner = mainWindow;

            var asm_description_attr = System.Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyDescriptionAttribute)) as System.Reflection.AssemblyDescriptionAttribute;
            string sUpdaterDeleverableName = asm_description_attr.Description;
            // The file name is built from the assembly's description attribute.
            sTempUpdatePath = System.IO.Path.GetTempPath() + "App" + sUpdaterDeleverableName + "Update.exe";
            m_sUpdateUrl = sUpdateUrl;

            // Closing the window other than by a finished download cancels a running download, so
            // its completion takes the cancel path and leaves the closed window alone.
            Closing += delegate
            {
                if (DialogResult != true && downloadClient != null)
                {
                    bCanceled = true;
                    downloadClient.CancelAsync();
                }
            };

            // All buttons start hidden, and the URL check below shows only the set that fits.
            btnOK.Visibility = Visibility.Collapsed;
            btnDownload.Visibility = Visibility.Collapsed;
            btnCancel.Visibility = Visibility.Collapsed;
            
            string sDirectory = AppDomain.CurrentDomain.BaseDirectory;
            sDirectory = sDirectory + "iCon.xml";
            XmlDocument xmlSettings = new XmlDocument();
            xmlSettings.Load(sDirectory);
            XmlElement xmlRoot = xmlSettings.DocumentElement;
            XmlNode xmlNode = xmlRoot.SelectSingleNode("/iCon/Update/@UPDATE_TXT_CONNECTING");
            txtUpdateInfo.Text = xmlNode.Value;
            // Only URLs starting with "http" or "ftp" count as an available update; null or any
            // other value shows the no-update text and only the OK button.
            if (sUpdateUrl != null && (sUpdateUrl.StartsWith("http") || sUpdateUrl.StartsWith("ftp")))
            {
                xmlNode = xmlRoot.SelectSingleNode("/iCon/Update/@UPDATE_TXT_NEWUPDATE");
                txtUpdateInfo.Text = xmlNode.Value;
                btnOK.Visibility = Visibility.Collapsed;
                btnDownload.Visibility = Visibility.Visible;
                btnCancel.Visibility = Visibility.Visible;
            }
            else
            {
                xmlNode = xmlRoot.SelectSingleNode("/iCon/Update/@UPDATE_TXT_NOUPDATE");
                txtUpdateInfo.Text = xmlNode.Value;
                btnOK.Visibility = Visibility.Visible;
                btnDownload.Visibility = Visibility.Collapsed;
                btnCancel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// DragMove throws when the left button is no longer pressed, so that failure is swallowed.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch { }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog.
            this.DialogResult = false;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before canceling so the completion callback takes the cancel path.
            bCanceled = true;
            if (downloadClient != null)
            {
                try
                {
                    downloadClient.CancelAsync();
                }
                catch { }
            }
            this.DialogResult = false;
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            string sDirectory = AppDomain.CurrentDomain.BaseDirectory;
            sDirectory = sDirectory + "iCon.xml";
            XmlDocument xmlSettings = new XmlDocument();
            xmlSettings.Load(sDirectory);
            XmlElement xmlRoot = xmlSettings.DocumentElement;
            XmlNode xmlNode = xmlRoot.SelectSingleNode("/iCon/Update/@UPDATE_TXT_UPDATE");
            txtUpdateInfo.Text = xmlNode.Value;

            // Disabled so a second click cannot start a parallel download to the same file.
            btnDownload.IsEnabled = false;
            progDownload.Value = 0;
            progDownload.Visibility = Visibility.Visible;

            Uri oUri = new Uri(m_sUpdateUrl);
            downloadClient = new MyWebClient();
            downloadClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(updateProductProgressCallback);
            downloadClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(updateProductDownloadCompletedCallback);
            downloadClient.DownloadFileAsync(oUri, sTempUpdatePath);
        }

        private void updateProductProgressCallback(object sender, DownloadProgressChangedEventArgs e)
        {
            // Progress events may arrive off the UI thread; in that case the call is re-posted to
            // the dispatcher and runs again there.
            if (progDownload.CheckAccess())
            {
                progDownload.Minimum = 0;
                progDownload.Maximum = e.TotalBytesToReceive;
                progDownload.Value = e.BytesReceived;
            }
            else
            {
                progDownload.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new DownloadProgressChangedEventHandler(updateProductProgressCallback), sender, e);
            }
        }

        private void updateProductDownloadCompletedCallback(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // Re-enabled for the case where the window is still open after a failed download.
            btnDownload.IsEnabled = true;

            // A failed download hands on no installer, as a canceled one.
            if (bCanceled || e.Error != null)
            {
                mainWindow.g_sUpdateInstaller = null;

                // If Cancel, Close or closing already gave the dialog a result, it is left as it
                // was.
                if (!this.DialogResult.HasValue)
                {
                    this.DialogResult = false;
                }
            }
            else
            {
                // Only a finished, uncanceled download reaches this branch, and the path is handed
                // over before the dialog closes with true.
                mainWindow.g_sUpdateInstaller = sTempUpdatePath;

                this.DialogResult = true;
            }
        }
    }

    internal class MyWebClient : WebClient
    {
        /// <summary>
        /// The cast to FtpWebRequest fails for non-FTP addresses, and the catch then asks the base
        /// client again, casting that request to HttpWebRequest; FTP requests get active mode.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address)
        {
            try
            {
                var request = (FtpWebRequest)base.GetWebRequest(address);
                request.UsePassive = false;
                return request;
            }
            catch
            {
                return (HttpWebRequest)base.GetWebRequest(address);
            }
        }
    }    
}
