/*
 * Runs the download tab. A pasted video page link is parsed on a background worker into its stream
 * variants, and the result becomes a row in the list's bound
 * ObservableCollection<DownloadData.FlashVideo>. The checked rows are then downloaded one after
 * another into the chosen folder. DownloadIndex drives a run: DownloadVideo starts the next
 * checked row, and each finish (the WebClient completion event or the RTMP component's stop event)
 * advances the index and calls DownloadVideo again until the list runs out. Stop and Delete all
 * end a run by cancelling the transfer, setting bDownloadCanceled and pushing DownloadIndex past
 * the end. InitControl must run before links are added, and UI strings are read from iCon.xml
 * beside the executable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml;
using HDX4VideoSites.VideoSites2;
using Ralbevel.Util.ExceptionReporter;

namespace iCon
{
    /// <summary>
    /// Interaktionslogik für ctrlDownload.xaml
    /// </summary>
    public partial class ctrlDownload : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Taken from Application.Current.MainWindow; used for the registry key root, the settings
        /// panel, the item counter and the player buttons.
        /// </summary>
        private Window1 mainWindow;
        /// <summary>
        /// Documents folder, always ending in a backslash so file names can be appended directly;
        /// also the starting folder of the folder dialog.
        /// </summary>
        string stdUserFolder;

        /// <summary>
        /// Parser core created in InitControl; the background worker calls it to turn a page link
        /// into a video item.
        /// </summary>
        private HDX4VideoSites.VideoSites2.VideoSites2Core vsites2CoreDownload;
        /// <summary>
        /// Result of the last parse, written on the worker thread and read by
        /// AddVideoToDownloadList after the worker completes.
        /// </summary>
        private HDX4VideoSites.VideoSites2.VideoItem2 vsites2DownloadItem;
        /// <summary>
        /// URL of the first stream of the last parse. It is null or too short when parsing failed,
        /// which is how the completion handler tells success from failure.
        /// </summary>
        string vsites2DownloadUrl;

        /// <summary>
        /// Link handed to the running parse; the worker reads it, and it is stored on the new row
        /// as InputUrl.
        /// </summary>
        private string sCurInputUrl = null;
        /// <summary>
        /// One parse at a time: AddItemToDownloadList returns early while this worker is busy.
        /// </summary>
        private BackgroundWorker WorkerLinkParser;

        /// <summary>
        /// HTTP/FTP transfer of the current row. It is null between runs, which menuDeleteAll_Click
        /// uses to tell whether a transfer may be active.
        /// </summary>
        private CookieAwareWebClient VideoDownloadClient;

        /// <summary>
        /// Set by Stop and Delete all. While set, the callbacks leave rows untouched, and
        /// DownloadVideo deletes the partial file and clears it when the run ends.
        /// </summary>
        private bool bDownloadCanceled = false;

        /// <summary>
        /// Blocks a second start while a run is active; cleared when DownloadVideo runs out of rows
        /// or the target folder is invalid.
        /// </summary>
        private bool bDownloading = false;

        /// <summary>
        /// Position in the ItemsSource collection of the row being downloaded; the progress and
        /// completion callbacks use it to find their row.
        /// </summary>
        private int DownloadIndex = 0;

        /// <summary>
        /// Full path of the file being written, kept so a cancelled run can delete it.
        /// </summary>
        private string sCurDownloadPath;

        /// <summary>
        /// RTMP transfer of the current row, used instead of VideoDownloadClient when the link
        /// starts with "rtmp".
        /// </summary>
        private ElmeLix.RtmpCom rtmpLib;

        /// <summary>
        /// Set by the two mouse-up handlers and cleared on header clicks.
        /// </summary>
        private bool bItemClick;
        /// <summary>
        /// Pack URI of the portal logo picked for the link being parsed; copied onto the row once
        /// parsing succeeds.
        /// </summary>
        private string sCurPortal;

        /// <summary>
        /// Sets the default target folder, loads the column header texts from iCon.xml and hooks
        /// the list's mouse handlers; the parser and worker are created later in InitControl.
        /// </summary>
        public ctrlDownload()
        {
            InitializeComponent();

            mainWindow = System.Windows.Application.Current.MainWindow as Window1;

            stdUserFolder = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            // Removing all but the last character leaves only the final character. For example,
            // "C:\Users\x\Documents" yields "s", so a backslash is appended.
            string backslashCheck = stdUserFolder.Remove(0, stdUserFolder.Length - 1);
            if (backslashCheck == @"\")
            {
                stdUserFolder = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            }
            else
            {
                stdUserFolder = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + @"\";
            }
            TextboxTargetPath.Text = stdUserFolder;
            btnTargetPath.ToolTip = stdUserFolder;

            btnAddLink.IsEnabled = false;

            string sCurPath = AppDomain.CurrentDomain.BaseDirectory;
            sCurPath += "iCon.xml";
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            // Each header is read from an attribute selected by XPath. A missing attribute makes
            // SelectSingleNode return null, and the following .Value throws.
            doc.Load(sCurPath);
            XmlElement root = doc.DocumentElement;
            XmlNode node1 = root.SelectSingleNode("/iCon/V6/@LIST_PORTAL");
            lvHeaderPortal.Header = node1.Value;
            node1 = root.SelectSingleNode("/iCon/Download/@LIST_NAME");
            lvHeaderName.Header = node1.Value;
            // The format column reuses the header text of the Convert section.
            node1 = root.SelectSingleNode("/iCon/Convert/List/@HEADER_FORMAT");
            lvHeaderFormat.Header = node1.Value;
            node1 = root.SelectSingleNode("/iCon/Download/@LIST_PROGRESS");
            lvHeaderProgress.Header = node1.Value;
            node1 = root.SelectSingleNode("/iCon/Download/@LIST_STATUS");
            lvHeaderStatus.Header = node1.Value;

            // add a event
            listViewDownload.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(this.listItem_MouseLeftButtonUp));
            // The Preview event tunnels before the bubbling MouseLeftButtonUp, so for the same
            // click bItemClick is first cleared and then set again if the bubbling event reaches
            // the list.
            listViewDownload.AddHandler(UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(this.listScroll_PreviewMouseLeftButtonUp));
        }

        /// <summary>
        /// Must be called before AddItemToDownloadList: it creates the parser core and the worker
        /// that method relies on, then restores the saved settings.
        /// </summary>
        public void InitControl()
        {
            vsites2CoreDownload = new HDX4VideoSites.VideoSites2.VideoSites2Core(false);
            vsites2CoreDownload.Init();

            string sSubKey = mainWindow.g_sAppRegKey + @"\Download";
            try
            {
                // OpenSubKey returns null when the key does not exist, so key.GetValue throws and
                // the catch creates the key. A missing "HQ" value throws the same way through
                // ToString.
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(sSubKey);
                TextboxTargetPath.Text = (string)key.GetValue("Path");
                // Only the stored string "0" unchecks best quality; any other value leaves the
                // checkbox as it already is.
                if (key.GetValue("HQ").ToString() == "0")
                {
                    CheckBoxBestQuality.IsChecked = false;
                }
                key.Close();
            }
            catch
            {
                // First run or unreadable values: writes the current folder and checkbox state so
                // the next start finds them.
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(sSubKey);
                key.SetValue("Path", TextboxTargetPath.Text);
                if (CheckBoxBestQuality.IsChecked == false)
                {
                    key.SetValue("HQ", "0");
                }
                else
                {
                    key.SetValue("HQ", "1");
                }
                key.Close();
            }

            WorkerLinkParser = new BackgroundWorker();
            WorkerLinkParser.DoWork += new DoWorkEventHandler(WorkerLinkParser_DoWork);
            WorkerLinkParser.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerLinkParser_RunWorkerCompleted);
        }


        /// <summary>
        /// Writes the target folder and the quality choice back under the same key InitControl
        /// reads. IsChecked null is stored as "1", because only false writes "0".
        /// </summary>
        public void CloseControl()
        {
            string sSubKey = mainWindow.g_sAppRegKey + @"\Download";
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(sSubKey);
            key.SetValue("Path", TextboxTargetPath.Text);
            if (CheckBoxBestQuality.IsChecked == false)
            {
                key.SetValue("HQ", "0");
            }
            else
            {
                key.SetValue("HQ", "1");
            }
            key.Close();
        }

        /// <summary>
        /// Lets the user pick the target folder and normalises it to end with a backslash, as
        /// DownloadVideo concatenates it with the file name.
        /// </summary>
        private void btnTargetPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.SelectedPath = stdUserFolder;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string sPath = dialog.SelectedPath;
                string backslashCheck = sPath.Remove(0, sPath.Length - 1);
                if (backslashCheck != @"\")
                {
                    sPath = sPath + @"\";
                }

                TextboxTargetPath.Text = sPath;
                btnTargetPath.ToolTip = sPath;
            }
        }

        /// <summary>
        /// The add button is enabled exactly when the link box holds any text.
        /// </summary>
        private void txtVideoLink_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtVideoLink.Text.Length > 0)
            {
                btnAddLink.IsEnabled = true;
            }
            else
            {
                btnAddLink.IsEnabled = false;
            }
        }

        private void txtVideoLink_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        private void btnAddLink_Click(object sender, RoutedEventArgs e)
        {
            string inputurl = txtVideoLink.Text;

            if (inputurl.Length > 0)
            {
                AddItemToDownloadList(inputurl);
            }
        }

        /// <summary>
        /// Picks a portal logo for the link, rejects known portals that PortalChecker marks as not
        /// downloadable, and then starts the background parse. The result is handled in
        /// WorkerLinkParser_RunWorkerCompleted.
        /// </summary>
        public void AddItemToDownloadList(string inputurl)
        {
            // A null worker, when InitControl has not run, throws here; the empty catch lets
            // execution continue.
            try
            {
                if (WorkerLinkParser.IsBusy == true)
                {
                    // A second link entered while a parse runs is dropped without a message.
                    return;
                }
            }
            catch
            {
            }

            if (inputurl.Contains("nicovideo.jp"))
            {
                // Copies the settings panel's login into this control's parser registered as
                // "NicoVideo" before parsing, so that site's parser gets the current credentials.
                if (mainWindow.ucSettings.txtBox_NicoEmailAddress.Text != null && mainWindow.ucSettings.pwd_NicoPassword.Password != null)
                {
                    vsites2CoreDownload.ParserInstanceManager["NicoVideo"].UserCredentials.Mail = mainWindow.ucSettings.txtBox_NicoEmailAddress.Text;
                    vsites2CoreDownload.ParserInstanceManager["NicoVideo"].UserCredentials.Password = mainWindow.ucSettings.pwd_NicoPassword.Password;
                }
            }

            // True when no known portal name occurs in the link. Such links skip the downloadable
            // check below and go straight to the parser.
            bool unknownlinkpage = false;

            // The whole URL is matched by substring and the first branch that matches wins. A link
            // containing both "google" and "youtube" therefore gets the google logo.
            if (inputurl.Contains("blip") == true)
            {
                sCurPortal = "pack://application:,,,/Images/Logos/smallLogoBlipTv.png";
            }
            else if (inputurl.Contains("clipfish") == true)
            {
                sCurPortal = "pack://application:,,,/Images/Logos/smallLogoClipfish.png";
            }
            else if (inputurl.Contains("dailymotion") == true)
            {
                sCurPortal = "pack://application:,,,/Images/Logos/smallLogoDailymotion.png";
            }
            else if (inputurl.Contains("google") == true)
            {
                sCurPortal = "pack://application:,,,/Images/Logos/smallLogoGoogle.png";
            }
            else if (inputurl.Contains("ifilm") == true)
            {
                sCurPortal = "pack://application:,,,/Images/Logos/smallLogoiFilm.png";
            }
            else if (inputurl.Contains("metacafe") == true)
            {
                sCurPortal = "pack://application:,,,/Images/Logos/smallLogoMetacafe.png";
            }
            else if (inputurl.Contains("vimeo") == true)
            {
                sCurPortal = "pack://application:,,,/Images/Logos/smallLogoMySpace.png";
            }
            else if (inputurl.Contains("myvideo") == true)
            {
                sCurPortal = "pack://application:,,,/Images/Logos/smallLogoMyVideo.png";
            }
            else if (inputurl.Contains("sevenload") == true)
            {
                sCurPortal = "pack://application:,,,/Images/Logos/smallLogoSevenLoad.png";
            }
            else if (inputurl.Contains("yahoo") == true)
            {
                sCurPortal = "pack://application:,,,/Images/Logos/smallLogoYahoo.png";
            }
            else if (inputurl.Contains("youtube") == true)
            {
                sCurPortal = "pack://application:,,,/Images/Logos/smallLogoYouTube.png";
            }
            else if (inputurl.Contains("nicovideo") == true)
            {
                sCurPortal = "pack://application:,,,/Images/Logos/smallLogoNico.png";
            }
            else
            {
                unknownlinkpage = true;
                sCurPortal = "pack://application:,,,/Images/Logos/smallLogoMT.png";
            }

            string sCurPath = AppDomain.CurrentDomain.BaseDirectory;
            sCurPath += "iCon.xml";
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(sCurPath);
            XmlElement root = doc.DocumentElement;

            // Only recognised portals are checked, so an unknown page is always handed to the
            // parser.
            if (mainWindow.PortalChecker.IsPortalDownloadable(inputurl) == false && unknownlinkpage == false)
            {
                XmlNode node1 = root.SelectSingleNode("/iCon/Messages/@MSG_NOT_DOWNLOADABLE");
                wndMessage mWindow = new wndMessage(node1.Value);
                mWindow.Show();
                return;
            }

            // Stored before the worker starts, because DoWork reads the field instead of an
            // argument.
            sCurInputUrl = inputurl;

            WorkerLinkParser.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a worker thread. It resets the result URL first so a failure cannot leave the
        /// previous link's URL behind. Any exception leaves the URL null, which the completion
        /// handler reports as an invalid link.
        /// </summary>
        private void WorkerLinkParser_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                vsites2DownloadUrl = null;
                vsites2DownloadItem = vsites2CoreDownload.GetVideoItemResult(sCurInputUrl).VideoItem;
                // Only the first variant is read here, as a success marker; the variant actually
                // downloaded is chosen in AddVideoToDownloadList.
                vsites2DownloadUrl = vsites2DownloadItem.Videos[0].Url;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Raised after DoWork. A URL longer than four characters counts as a successful parse: the
        /// row is added, the link box cleared and a modal message shown. Anything else shows the
        /// invalid-link message.
        /// </summary>
        private void WorkerLinkParser_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (vsites2DownloadUrl != null && vsites2DownloadUrl.Length > 4)
            {
                this.AddVideoToDownloadList();
                txtVideoLink.Text = null;
                string sCurPath = AppDomain.CurrentDomain.BaseDirectory;
                sCurPath += "iCon.xml";
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(sCurPath);
                XmlElement root = doc.DocumentElement;
                XmlNode node1 = root.SelectSingleNode("/iCon/Messages/@MSG_URL_ADDED");
                wndMessage mWindow = new wndMessage(node1.Value);
                mWindow.ShowDialog();
            }
            else
            {
                string sCurPath = AppDomain.CurrentDomain.BaseDirectory;
                sCurPath += "iCon.xml";
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(sCurPath);
                XmlElement root = doc.DocumentElement;
                XmlNode node1 = root.SelectSingleNode("/iCon/Messages/@TXT_INVALID_LINK");
                wndMessage mWindow = new wndMessage(node1.Value);
                mWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Builds a row from the last parse: a file name from the title, the chosen stream's link,
        /// cookie and extension, and the portal logo. It then optionally starts the download at
        /// once.
        /// </summary>
        private void AddVideoToDownloadList()
        {
            string pFileName = vsites2DownloadItem.Title;
            // Characters that Windows forbids in file names, plus newline and tab, become spaces.
            // For example, "Part 1: A/B?" becomes "Part 1  A B ".
            pFileName = pFileName.Replace(@"\", " ");
            pFileName = pFileName.Replace(@"/", " ");
            pFileName = pFileName.Replace(@"|", " ");
            pFileName = pFileName.Replace(@":", " ");
            pFileName = pFileName.Replace(@"*", " ");
            pFileName = pFileName.Replace(@"?", " ");
            pFileName = pFileName.Replace(@"<", " ");
            pFileName = pFileName.Replace(@">", " ");
            pFileName = pFileName.Replace("\"", " ");
            pFileName = pFileName.Replace("\n", " ");
            pFileName = pFileName.Replace("\t", " ");
            // Entities are decoded after the umlaut replacements, so "&amp;auml;" has no "&auml;"
            // in it yet. It becomes the literal text "&auml;" rather than "ae".
            pFileName = pFileName.Replace("&auml;", "ae");
            pFileName = pFileName.Replace("&Auml;", "Ae");
            pFileName = pFileName.Replace("&ouml;", "oe");
            pFileName = pFileName.Replace("&Ouml;", "Oe");
            pFileName = pFileName.Replace("&uuml;", "ue");
            pFileName = pFileName.Replace("&Uuml;", "Ue");
            pFileName = pFileName.Replace("&szlig;", "ss");
            pFileName = pFileName.Replace("&amp;", "&");
            pFileName = pFileName.Replace("&#039;", "'");
            pFileName = pFileName.Replace("&#39;", "'");

            DownloadData.FlashVideo pItem = new DownloadData.FlashVideo();
            pItem.FileName = pFileName;
            pItem.InputUrl = sCurInputUrl;

            // With best quality checked, the variant with the largest pixel count wins. For
            // 640x360 (230400) and 1280x720 (921600) that is index 1. Ties keep the earlier
            // variant, and when unchecked index 0 is used.
            int ihighestres = 0;
            int iBestQuality = 0;
            if (CheckBoxBestQuality.IsChecked == true)
            {
                for (int j = 0; j < vsites2DownloadItem.Videos.Count; j++)
                {
                    Resolution2 res = vsites2DownloadItem.Videos[j].Resolution;
                    int resCheck = res.X * res.Y;
                    if (resCheck > ihighestres)
                    {
                        ihighestres = resCheck;
                        iBestQuality = j;
                    }
                }
            }

            try
            {
                // If the chosen variant cannot be read, no row is added.
                pItem.FileLink = vsites2DownloadItem.Videos[iBestQuality].Url;
            }
            catch (Exception)
            {
                return;
            }
            try
            {
                pItem.Cookie = vsites2DownloadItem.Videos[iBestQuality].Cookie;
            }
            catch
            {
            }
            pItem.FileExt = vsites2DownloadItem.Videos[iBestQuality].Extension;

            // Extensions include the dot, so ".flv" gives the format text "FLV", while FileExt
            // keeps ".flv" for the file path.
            string sCheck = pItem.FileExt.ToUpper();
            pItem.FileFormat = sCheck.Replace(@".", "");

            pItem.PortalLogo = sCurPortal;
            // IsSelected is the row's download check mark, not the list selection. New rows are
            // checked so the next run picks them up.
            pItem.IsSelected = true;
            pItem.ProgressValue = 0;
            pItem.Status = "-";

            (listViewDownload.ItemsSource as ObservableCollection<DownloadData.FlashVideo>).Add(pItem);

            // The code relies on ItemsSource being an
            // ObservableCollection<DownloadData.FlashVideo>; every list access in this class casts
            // to it.
            this.ButtonCheck();

            // If a run is already active, the call returns at once. The new row is still
            // downloaded in that run, because DownloadVideo re-reads the collection count on each
            // step.
            if (mainWindow.ucSettings.checkBoxStartDownload.IsChecked == true)
            {
                btnStartDownload_Click(null, null);
            }
        }

        /// <summary>
        /// Starts a run over all checked rows. Sender and args are unused, so
        /// AddVideoToDownloadList can call it with nulls.
        /// </summary>
        private void btnStartDownload_Click(object sender, RoutedEventArgs e)
        {
            if (bDownloading == true)
            {
                return;
            }

            int iAllCount = listViewDownload.Items.Count;
            if (iAllCount <= 0)
            {
                return;
            }

            this.bDownloading = true;

            try
            {
                // Removing any sort makes the displayed order match the collection positions that
                // DownloadIndex walks, so the row being updated is the one shown in progress.
                listViewDownload.Items.SortDescriptions.Clear();
            }
            catch
            { }

            // The list is disabled for the whole run, which also makes listViewDownload_KeyDown
            // ignore its shortcuts.
            listViewDownload.IsEnabled = false;
            mainWindow.g_bDownloadVideo = true;

            string sCurPath = AppDomain.CurrentDomain.BaseDirectory;
            sCurPath += "iCon.xml";
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(sCurPath);
            XmlElement root = doc.DocumentElement;

            DirectoryInfo output = new DirectoryInfo(TextboxTargetPath.Text);
            // A missing folder undoes the flags set above and shows a message before anything is
            // downloaded.
            if (!output.Exists)
            {
                this.bDownloading = false;
                listViewDownload.IsEnabled = true;
                mainWindow.g_bDownloadVideo = false;
                XmlNode node1 = root.SelectSingleNode("/iCon/Messages/@TXT_INVALID_PATH");
                wndMessage mWindow = new wndMessage(node1.Value);
                mWindow.ShowDialog();
                return;
            }

            btnStartDownload.Visibility = Visibility.Hidden;
            btnStopDownload.Visibility = Visibility.Visible;

            DownloadIndex = 0;
            DownloadVideo();
        }

        /// <summary>
        /// Cancels whichever transfer is active, then moves DownloadIndex to the end.
        /// WebClient.CancelAsync still raises DownloadFileCompleted, so the completion callback
        /// advances the index and DownloadVideo then ends the run and deletes the partial file.
        /// </summary>
        private void btnStopDownload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (rtmpLib != null)
                {
                    rtmpLib.CancelDownload();
                }

                if (VideoDownloadClient != null)
                {
                    VideoDownloadClient.CancelAsync();
                }
            }
            catch { }

            bDownloadCanceled = true;

            // Pointing past the last row makes the next DownloadVideo call find no row and finish
            // the run.
            DownloadIndex = listViewDownload.Items.Count;
        }

        /// <summary>
        /// Progress events from the web client. After a Stop, DownloadIndex may equal the count, so
        /// the flag check also keeps the index lookup in range.
        /// </summary>
        private void DownloadProgressCallback(object sender, DownloadProgressChangedEventArgs e)
        {
            if (bDownloadCanceled == false)
            {
                DownloadData.FlashVideo pCurReadyItem = (listViewDownload.ItemsSource as ObservableCollection<DownloadData.FlashVideo>)[DownloadIndex];
                pCurReadyItem.ProgressValue = e.ProgressPercentage;
            }
        }

        /// <summary>
        /// Shared end-of-row step for the web client and for the RTMP stop event, which passes
        /// nulls; neither argument is read. The row is marked done and unchecked so later runs skip
        /// it. The index then always advances, even after a cancel, so the run can end.
        /// </summary>
        private void DownloadFileCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            if (bDownloadCanceled == false)
            {
                DownloadData.FlashVideo pCurReadyItem = (listViewDownload.ItemsSource as ObservableCollection<DownloadData.FlashVideo>)[DownloadIndex];
                pCurReadyItem.ProgressValue = 100;

                string sCurPath = AppDomain.CurrentDomain.BaseDirectory;
                sCurPath += "iCon.xml";
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(sCurPath);
                XmlElement root = doc.DocumentElement;
                XmlNode node1 = root.SelectSingleNode("/iCon/Download/@TXT_DL_DONE");
                pCurReadyItem.Status = node1.Value;
                pCurReadyItem.IsSelected = false;
                pCurReadyItem.IsDownloading = false;
            }

            DownloadIndex++;

            DownloadVideo();
        }

        /// <summary>
        /// Starts the next checked row from DownloadIndex on. When no checked row is left, or Stop
        /// moved the index past the end, the tab returns to the state it had before the start.
        /// </summary>
        private void DownloadVideo()
        {
            // Skips unchecked rows. For example, with rows [checked, unchecked, checked] and index
            // 1, the loop stops at 2.
            ObservableCollection<DownloadData.FlashVideo> pList = listViewDownload.ItemsSource as ObservableCollection<DownloadData.FlashVideo>;
            while (DownloadIndex < pList.Count && pList[DownloadIndex].IsSelected == false)
            {
                DownloadIndex++;
            }

            if (DownloadIndex >= pList.Count)
            {
                this.bDownloading = false;
                listViewDownload.IsEnabled = true;
                mainWindow.g_bDownloadVideo = false;
                btnStartDownload.Visibility = Visibility.Visible;
                btnStopDownload.Visibility = Visibility.Hidden;
                VideoDownloadClient = null;
                rtmpLib = null;
                // After a Stop the file of the cancelled row is incomplete; the flag is cleared so
                // the next run records progress again.
                if (bDownloadCanceled == true)
                {
                    // Deletes the file of the row that was interrupted.
                    File.Delete(sCurDownloadPath);
                    bDownloadCanceled = false;
                }
                return;
            }

            DownloadData.FlashVideo pCurItem = pList[DownloadIndex];

            string sCurPath = AppDomain.CurrentDomain.BaseDirectory;
            sCurPath += "iCon.xml";
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(sCurPath);
            XmlElement root = doc.DocumentElement;
            XmlNode node1 = root.SelectSingleNode("/iCon/Download/@TXT_DL_LOADING");
            pCurItem.Status = node1.Value;
            pCurItem.IsDownloading = true;

            // The target folder text ends in a backslash, so this yields, for example,
            // "C:\Videos\" + "Clip" + ".flv".
            sCurDownloadPath = TextboxTargetPath.Text + pCurItem.FileName + pCurItem.FileExt;

            if (pCurItem.FileLink.StartsWith("rtmp"))
            {
                // IRtmpCom offers only StartDownload and CancelDownload: neither the link nor
                // sCurDownloadPath can be handed to the component.
                try
                {
                    rtmpLib = new ElmeLix.RtmpCom();
                    rtmpLib.RtmpStart += new ElmeLix._IRtmpComEvents_RtmpStartEventHandler(rtmpLib_RtmpStart);
                    rtmpLib.RtmpError += new ElmeLix._IRtmpComEvents_RtmpErrorEventHandler(rtmpLib_RtmpError);
                    // The handlers capture pCurItem, so progress goes to this row even though
                    // DownloadIndex is not consulted.
                    rtmpLib.RtmpProgress += delegate(int lCurrentProgress) { pCurItem.ProgressValue = lCurrentProgress; };
                    // The stop event feeds the same completion step as the web client, which
                    // advances to the next row.
                    rtmpLib.RtmpStop += delegate { DownloadFileCompletedCallback(null, null); };
                    rtmpLib.StartDownload();
                }
                catch (Exception ex)
                {
                    // Creating the component throws a COMException where it is not registered.
                    new EMExceptionReporter(ex);
                    // A row whose RTMP transfer cannot start is skipped; its Status keeps the
                    // loading text, and the run continues with the next index.
                    DownloadIndex++;
                    DownloadVideo();
                    return;
                }
            }
            else
            {
                // http, https and ftp links; the row's cookies are those of the page the parser read.
                VideoDownloadClient = new CookieAwareWebClient(pCurItem.Cookie);
                VideoDownloadClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressCallback);
                VideoDownloadClient.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadFileCompletedCallback);
                // The transfer runs asynchronously. Progress and completion arrive through the two
                // callbacks above, which find the row by DownloadIndex.
                VideoDownloadClient.DownloadFileAsync(new Uri(pCurItem.FileLink), sCurDownloadPath);
            }
        }

        private void rtmpLib_RtmpError(int lErrorCode)
        {
        }

        private void rtmpLib_RtmpStart()
        {
        }

        /// <summary>
        /// Keyboard equivalents of the context menu, ignored while a run has disabled the list.
        /// Modifiers are compared for equality, so Ctrl+S and Ctrl+Alt+S reach different actions.
        /// </summary>
        private void listViewDownload_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (listViewDownload.IsEnabled == false)
            {
                return;
            }

            if (e.Key == Key.F && Keyboard.Modifiers == ModifierKeys.Control)
            {
                this.menuOpenPath_Click(null, null);
            }
            if (e.Key == Key.B && Keyboard.Modifiers == ModifierKeys.Control)
            {
                this.linkBrowser_Click(null, null);
            }
            if (e.Key == Key.S && Keyboard.Modifiers == ModifierKeys.Control)
            {
                this.menuCheckItem_Click(null, null);
            }
            if (e.Key == Key.D && Keyboard.Modifiers == ModifierKeys.Control)
            {
                this.menuUncheckItem_Click(null, null);
            }
            if (e.Key == Key.S && Keyboard.Modifiers == (ModifierKeys.Alt | ModifierKeys.Control))
            {
                this.menuCheckAll_Click(null, null);
            }
            if (e.Key == Key.D && Keyboard.Modifiers == (ModifierKeys.Alt | ModifierKeys.Control))
            {
                this.menuUncheckAll_Click(null, null);
            }
            if (e.Key == Key.Delete)
            {
                this.menuDeleteItem_Click(null, null);
            }
            if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Control)
            {
                this.menuDeleteAll_Click(null, null);
            }
        }

        /// <summary>
        /// While the download list is shown, the main window's player navigation and play controls
        /// are disabled, and the start button and counter are refreshed.
        /// </summary>
        private void listViewDownload_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (listViewDownload.IsVisible == true)
            {
                mainWindow.btnPlayer_Back.IsEnabled = false;
                mainWindow.btnPlayer_Next.IsEnabled = false;
                mainWindow.btnPlayer_Play.IsEnabled = false;
                mainWindow.mainMenu_Back.IsEnabled = false;
                mainWindow.mainMenu_Next.IsEnabled = false;
                mainWindow.mainMenu_Play.IsEnabled = false;

                this.ButtonCheck();
            }
        }

        /// <summary>
        /// Opening the folder and opening the page in the browser apply to one row, so both are
        /// disabled when several rows are selected.
        /// </summary>
        private void listViewDownload_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            menuItemOpenPath.IsEnabled = true;
            menuItemBrowser.IsEnabled = true;
            if (listViewDownload.SelectedItems.Count > 1)
            {
                menuItemOpenPath.IsEnabled = false;
                menuItemBrowser.IsEnabled = false;
            }
        }

        /// <summary>
        /// Opens the target folder through the shell; it does nothing while the list is empty.
        /// </summary>
        private void menuOpenPath_Click(object sender, RoutedEventArgs e)
        {
            int iAllCount = listViewDownload.Items.Count;
            if (iAllCount == 0)
            {
                return;
            }

            Process.Start(TextboxTargetPath.Text);
        }

        /// <summary>
        /// Checks every selected row for download by mapping each selected item to its position in
        /// the view.
        /// </summary>
        private void menuCheckItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewDownload.Items.Count <= 0)
            {
                return;
            }

            if (listViewDownload.SelectedIndex < 0 || listViewDownload.SelectedIndex >= listViewDownload.Items.Count)
            {
                return;
            }

            int iAllCount = listViewDownload.Items.Count;
            if (iAllCount == 0)
            {
                return;
            }

            int iAllSelectedCount = listViewDownload.SelectedItems.Count;

            for (int i = 0; i < iAllSelectedCount; i++)
            {
                int objItemIndex = listViewDownload.Items.IndexOf(listViewDownload.SelectedItems[i]);
                DownloadData.FlashVideo pCurReadyItem = listViewDownload.Items[objItemIndex] as DownloadData.FlashVideo;

                pCurReadyItem.IsSelected = true;
            }
        }

        /// <summary>
        /// Same walk as menuCheckItem_Click, clearing the download check mark instead.
        /// </summary>
        private void menuUncheckItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewDownload.Items.Count <= 0)
            {
                return;
            }

            if (listViewDownload.SelectedIndex < 0 || listViewDownload.SelectedIndex >= listViewDownload.Items.Count)
            {
                return;
            }

            int iAllCount = listViewDownload.Items.Count;
            if (iAllCount == 0)
            {
                return;
            }

            int iAllSelectedCount = listViewDownload.SelectedItems.Count;

            for (int i = 0; i < iAllSelectedCount; i++)
            {
                int objItemIndex = listViewDownload.Items.IndexOf(listViewDownload.SelectedItems[i]);
                DownloadData.FlashVideo pCurReadyItem = listViewDownload.Items[objItemIndex] as DownloadData.FlashVideo;

                pCurReadyItem.IsSelected = false;
            }
        }

        /// <summary>
        /// Sets the check mark on every row, indexing the source collection directly.
        /// </summary>
        private void menuCheckAll_Click(object sender, RoutedEventArgs e)
        {
            int iAllCount = listViewDownload.Items.Count;
            if (iAllCount == 0)
            {
                return;
            }

            for (int i = 0; i < iAllCount; i++)
            {
                DownloadData.FlashVideo pCurReadyItem = (listViewDownload.ItemsSource as ObservableCollection<DownloadData.FlashVideo>)[i];
                pCurReadyItem.IsSelected = true;
            }
        }

        private void menuUncheckAll_Click(object sender, RoutedEventArgs e)
        {
            int iAllCount = listViewDownload.Items.Count;
            if (iAllCount == 0)
            {
                return;
            }

            for (int i = 0; i < iAllCount; i++)
            {
                DownloadData.FlashVideo pCurReadyItem = (listViewDownload.ItemsSource as ObservableCollection<DownloadData.FlashVideo>)[i];
                pCurReadyItem.IsSelected = false;
            }
        }

        /// <summary>
        /// Removes the selected rows from the source collection. The list then selects its first
        /// row, and the start button and counter are refreshed.
        /// </summary>
        private void menuDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            if (listViewDownload.Items.Count <= 0)
            {
                return;
            }

            if (listViewDownload.SelectedIndex < 0 || listViewDownload.SelectedIndex >= listViewDownload.Items.Count)
            {
                return;
            }

            int iAllCount = listViewDownload.Items.Count;
            if (iAllCount == 0)
            {
                return;
            }

            int iAllSelectedCount = listViewDownload.SelectedItems.Count;

            for (int i = 0; i < iAllSelectedCount; i++)
            {
                // Index 0 is used on every pass because a removed item also leaves SelectedItems.
                // With three rows selected, each pass removes whatever is first, and the count
                // taken beforehand stops the loop.
                int objItemIndex = listViewDownload.Items.IndexOf(listViewDownload.SelectedItems[0]);
                DownloadData.FlashVideo pCurReadyItem = listViewDownload.Items[objItemIndex] as DownloadData.FlashVideo;

                (listViewDownload.ItemsSource as ObservableCollection<DownloadData.FlashVideo>).Remove(pCurReadyItem);

                var view = CollectionViewSource.GetDefaultView(listViewDownload.ItemsSource);
                view.Refresh();
            }
            listViewDownload.SelectedIndex = 0;
            this.ButtonCheck();
        }

        /// <summary>
        /// Clears the list. If a web transfer object exists, it is cancelled first and the run is
        /// marked as stopped. The completion callback then finds an empty list, ends the run and
        /// deletes the partial file.
        /// </summary>
        private void menuDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            int iAllCount = listViewDownload.Items.Count;
            if (iAllCount == 0)
            {
                return;
            }

            if (VideoDownloadClient != null)
            {
                try
                {
                    VideoDownloadClient.CancelAsync();
                    bDownloadCanceled = true;

                    DownloadIndex = listViewDownload.Items.Count;

                    (listViewDownload.ItemsSource as ObservableCollection<DownloadData.FlashVideo>).Clear();
                }
                catch
                { }
            }
            else
            {
                (listViewDownload.ItemsSource as ObservableCollection<DownloadData.FlashVideo>).Clear();
            }
            this.ButtonCheck();
        }

        /// <summary>
        /// Shows the portal view and loads the page the row was parsed from. SelectedItem is the
        /// first selected row.
        /// </summary>
        private void linkBrowser_Click(object sender, RoutedEventArgs e)
        {
            if (listViewDownload.Items.Count <= 0)
            {
                return;
            }

            if (listViewDownload.SelectedIndex < 0 || listViewDownload.SelectedIndex >= listViewDownload.Items.Count)
            {
                return;
            }

            int iAllCount = listViewDownload.Items.Count;
            if (iAllCount == 0)
            {
                return;
            }

            DownloadData.FlashVideo pCurReadyItem = (DownloadData.FlashVideo)listViewDownload.SelectedItem;

            mainWindow.MakeVisible(mainWindow.ucPortalView);
            mainWindow.ucPortalView.SetURL(pCurReadyItem.InputUrl);
        }

        private void menuSelectAll_Click(object sender, RoutedEventArgs e)
        {
            listViewDownload.SelectAll();
        }

        /// <summary>
        /// Header of the last sort and its direction; a second click on the same header reverses
        /// the direction.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked = null;
        private ListSortDirection _lastDirection = ListSortDirection.Ascending;

        /// <summary>
        /// Sorts by the clicked column's bound property. A new header starts ascending and the same
        /// header toggles: Name gives ascending, Name again gives descending, Status gives
        /// ascending. The arrow template moves to the clicked header, and padding headers and
        /// unknown columns are ignored.
        /// </summary>
        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            bItemClick = false;
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked != null)
            {
                if (headerClicked.Role != GridViewColumnHeaderRole.Padding)
                {
                    ListSortDirection direction;

                    if (headerClicked != _lastHeaderClicked)
                    {
                        direction = ListSortDirection.Ascending;
                    }
                    else
                    {
                        if (_lastDirection == ListSortDirection.Ascending)
                        {
                            direction = ListSortDirection.Descending;
                        }
                        else
                        {
                            direction = ListSortDirection.Ascending;
                        }
                    }

                    string sortBy = null;

                    if (headerClicked.Column == lvHeaderPortal)
                    {
                        sortBy = "PortalLogo";
                    }
                    else if (headerClicked.Column == lvHeaderName)
                    {
                        sortBy = "FileName";
                    }
                    else if (headerClicked.Column == lvHeaderFormat)
                    {
                        sortBy = "FileFormat";
                    }
                    else if (headerClicked.Column == lvHeaderProgress)
                    {
                        sortBy = "ProgressValue";
                    }
                    else if (headerClicked.Column == lvHeaderStatus)
                    {
                        sortBy = "Status";
                    }
                    else
                    {
                        return;
                    }

                    Sort(sortBy, direction);

                    if (direction == ListSortDirection.Ascending)
                    {
                        headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowUp"] as DataTemplate;
                    }
                    else
                    {
                        headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowDown"] as DataTemplate;
                    }

                    // Remove arrow from previously sorted header
                    if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                    {
                        _lastHeaderClicked.Column.HeaderTemplate = null;
                    }


                    _lastHeaderClicked = headerClicked;
                    _lastDirection = direction;
                }
            }
        }

        /// <summary>
        /// Replaces any existing sort with a single key. btnStartDownload_Click clears it again
        /// before a run.
        /// </summary>
        private void Sort(string sortBy, ListSortDirection direction)
        {
            listViewDownload.Items.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            listViewDownload.Items.SortDescriptions.Add(sd);
            listViewDownload.Items.Refresh();
        }

        private void listItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            bItemClick = true;
        }

        private void listScroll_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            bItemClick = false;
        }

        /// <summary>
        /// Shows the row count on the main window's badge and hides the badge and the context menu
        /// when the list is empty.
        /// </summary>
        private int CountItems()
        {
            int iAllCount = listViewDownload.Items.Count;
            if (iAllCount <= 0)
            {
                mainWindow.gridCountDownload.Visibility = System.Windows.Visibility.Hidden;
                mainWindow.txtDownloadListCount.Text = "0";
                listViewDownload.ContextMenu.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                mainWindow.gridCountDownload.Visibility = System.Windows.Visibility.Visible;
                mainWindow.txtDownloadListCount.Text = iAllCount.ToString();
                listViewDownload.ContextMenu.Visibility = System.Windows.Visibility.Visible;
            }
            return iAllCount;
        }

        /// <summary>
        /// The start button is enabled exactly when the list has rows.
        /// </summary>
        private void ButtonCheck()
        {
            int iAllCount = CountItems();
            btnStartDownload.IsEnabled = true;
            if (iAllCount == 0)
            {
                btnStartDownload.IsEnabled = false;
            }
        }
    }
}
