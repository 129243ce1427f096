using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace iCon
{
    /// <summary>
    /// Interaction logic for ctrlConvertVideo.xaml
    /// </summary>
    public partial class ctrlConvertVideo : UserControl
    {
        private Window1 mainWindow;
        private BatchEncoder oBatchEncoder;
        private String stdFileFilter = "*.avi, *.mpg, *.mpeg, *.mp4, *.wmv, *.mov, *.flv, *.mkv|*.avi;*.mpg;*.mpeg;*.mp4;*.wmv;*.mov;*.flv;*.mkv|*.*|*.*";
        private string stdUserFolder;

        // the running conversion
        private bool bConverting = false;
        private int iSelectedAll = 0;
        private int iSelectedCur = 0;
        // the checked rows in job order: VideoFileListItem or VideoDVDListItem
        private ArrayList convertItems = new ArrayList();

        public ctrlConvertVideo()
        {
            InitializeComponent();
            mainWindow = Application.Current.MainWindow as Window1;

            // columns
            lvFilesNameHeader.Header = lvDVDNameHeader.Header = ReadText(@"/iCon/Convert/List/@HEADER_NAME");
            lvFilesFormatHeader.Header = lvDVDFormatHeader.Header = ReadText(@"/iCon/Convert/List/@HEADER_FORMAT");
            lvFilesDurationHeader.Header = lvDVDDurationHeader.Header = ReadText(@"/iCon/Convert/List/@HEADER_DURATION");
        }

        /// <summary>
        /// Fills the formats and the output folder first and creates the encoder last: where the
        /// engine cannot be created (its licence refused) the exception goes to the caller, the
        /// rest of the tab works and only Convert stays disabled.
        /// </summary>
        public void InitControl()
        {
            // One entry per video profile beside the exe, its text the file name ("MP4").
            ctrlConvertAudio.FillFormats(comboFormat, @"Profiles\Video\");
            comboFormat.SelectedIndex = 0;

            // Output names are appended to the folder directly, so it ends in a backslash.
            stdUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
            if (stdUserFolder.EndsWith(@"\") == false)
            {
                stdUserFolder += @"\";
            }
            TextboxConvertPath.Text = stdUserFolder;

            oBatchEncoder = new BatchEncoder();
            btnConvert.IsEnabled = true;
        }

        private static string ReadText(string sXPath)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(System.AppDomain.CurrentDomain.BaseDirectory + @"iCon.xml");
            return xmlDoc.DocumentElement.SelectSingleNode(sXPath).Value;
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The player has nothing to play on this tab.
            if (this.IsVisible == true)
            {
                mainWindow.btnPlayer_Back.IsEnabled = false;
                mainWindow.btnPlayer_Next.IsEnabled = false;
                mainWindow.btnPlayer_Play.IsEnabled = false;
                mainWindow.mainMenu_Back.IsEnabled = false;
                mainWindow.mainMenu_Next.IsEnabled = false;
                mainWindow.mainMenu_Play.IsEnabled = false;
            }
        }

        private void btnShowFiles_Click(object sender, RoutedEventArgs e)
        {
            listViewVideoFiles.Visibility = Visibility.Visible;
            listViewVideoDVD.Visibility = Visibility.Collapsed;
        }

        private void btnShowDVD_Click(object sender, RoutedEventArgs e)
        {
            listViewVideoFiles.Visibility = Visibility.Collapsed;
            listViewVideoDVD.Visibility = Visibility.Visible;
        }

        private void btnAddFiles_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Multiselect = true;
            openFileDialog.Filter = stdFileFilter;
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                foreach (string sInputFile in openFileDialog.FileNames)
                {
                    VideoFileListData.VideoFileListItem videoItem = new VideoFileListData.VideoFileListItem();
                    videoItem.FileName = System.IO.Path.GetFileNameWithoutExtension(sInputFile);
                    videoItem.FileLink = sInputFile;
                    videoItem.FileFormat = System.IO.Path.GetExtension(sInputFile).TrimStart('.').ToUpper();
                    // New rows start checked, so they are included in the next conversion.
                    videoItem.IsSelected = true;
                    (listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>).Add(videoItem);
                }
                btnShowFiles_Click(null, null);
            }
        }

        private void btnAddDVD_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog openFolderDialog = new System.Windows.Forms.FolderBrowserDialog();
            openFolderDialog.ShowNewFolderButton = false;
            if (openFolderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ctrlConvertAudio.AddDVDTitles(openFolderDialog.SelectedPath, listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>);
                btnShowDVD_Click(null, null);
            }
        }

        /// <summary>
        /// wndVideoInformation reads and edits the selected rows of the visible list itself.
        /// </summary>
        private void menuVideoInformation_Click(object sender, RoutedEventArgs e)
        {
            ListView listView = (listViewVideoFiles.Visibility == Visibility.Visible) ? listViewVideoFiles : listViewVideoDVD;
            if (listView.SelectedItems.Count <= 0)
            {
                return;
            }
            new wndVideoInformation().ShowDialog();
        }

        private void btnTargetPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.SelectedPath = stdUserFolder;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                String sConvertPath = dialog.SelectedPath;
                // Keeps the trailing backslash that BatchEncoder appends the file names to.
                if (sConvertPath.EndsWith(@"\") == false)
                {
                    sConvertPath += @"\";
                }
                TextboxConvertPath.Text = sConvertPath;
                btnTargetPath.ToolTip = sConvertPath;
            }
        }

        private void btnConvert_Click(object sender, RoutedEventArgs e)
        {
            if (bConverting == true) { return; }

            bool bFiles = (listViewVideoFiles.Visibility == Visibility.Visible);
            ListView listView = bFiles ? listViewVideoFiles : listViewVideoDVD;
            if (listView.Items.Count <= 0)
            {
                new wndMessage(ReadText(@"/iCon/Messages/@TXT_NO_ENTRYS")).ShowDialog();
                return;
            }
            if (!new DirectoryInfo(TextboxConvertPath.Text).Exists)
            {
                new wndMessage(ReadText(@"/iCon/Messages/@TXT_INVALID_PATH")).ShowDialog();
                return;
            }
            convertItems.Clear();
            if (bFiles)
            {
                convertItems.AddRange((listViewVideoFiles.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>).Where(item => item.IsSelected).ToList());
            }
            else
            {
                convertItems.AddRange((listViewVideoDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>).Where(item => item.IsSelected).ToList());
            }
            iSelectedAll = convertItems.Count;
            if (iSelectedAll <= 0)
            {
                new wndMessage(ReadText(@"/iCon/Messages/@TXT_NO_ENTRYS_SEL")).ShowDialog();
                return;
            }

            // The engine takes the profile's whole XML text; the output extension is the profile's.
            XmlDocument profileDoc = new XmlDocument();
            profileDoc.Load((string)((ComboBoxItem)comboFormat.SelectedItem).Tag);
            string sFileExt = profileDoc.DocumentElement.SelectSingleNode("m_CmFile/sFileExt/@defValue").Value;
            string sProfile = profileDoc.OuterXml;

            bConverting = true;
            mainWindow.g_bConvertVideo = true;
            iSelectedCur = 0;
            progConvertAll.Maximum = iSelectedAll * 100;
            txtConvertStatus.Text = ReadText(@"/iCon/Convert/Progress/@TXT_INFO_WORKING");
            btnConvertDone.Visibility = Visibility.Hidden;
            btnCancelConvert.Visibility = Visibility.Visible;
            gridList.Visibility = Visibility.Hidden;
            gridConvert.Visibility = Visibility.Visible;

            // every checked row goes to the encoder, then one run converts them in order
            foreach (object item in convertItems)
            {
                VideoFileListData.VideoFileListItem fileItem = item as VideoFileListData.VideoFileListItem;
                if (fileItem != null)
                {
                    oBatchEncoder.AddVideoFile(this, fileItem.FileLink, fileItem.FileName, TextboxConvertPath.Text, sFileExt, sProfile,
                        fileItem.dCutStartPosition, fileItem.dCutStopPosition);
                }
                else
                {
                    VideoDVDListData.VideoDVDListItem dvdItem = item as VideoDVDListData.VideoDVDListItem;
                    oBatchEncoder.AddVideoDVD(this, dvdItem.FileLink, dvdItem.iTitle, TextboxConvertPath.Text, dvdItem.lStartTime, dvdItem.lDuration,
                        dvdItem.iSelectedLanguage, dvdItem.iSelectedSubpicture, dvdItem.FileName, sFileExt, sProfile,
                        dvdItem.dCutStartPosition, dvdItem.dCutStopPosition);
                }
            }
            ShowConvertRow();
            // The engine may raise its events inside Run, so everything is set before it.
            oBatchEncoder.Run();
        }

        /// <summary>
        /// Shows the row at iSelectedCur as the one being converted.
        /// </summary>
        private void ShowConvertRow()
        {
            object item = convertItems[iSelectedCur];
            string sName = (item is VideoFileListData.VideoFileListItem) ? (item as VideoFileListData.VideoFileListItem).FileName : (item as VideoDVDListData.VideoDVDListItem).FileName;
            txtInfoFile.Text = (iSelectedCur + 1) + " / " + iSelectedAll + ", " + sName;
            progConvertAll.Value = iSelectedCur * 100;
        }

        public void OnConvertProgress(int iProgressValue)
        {
            if (bConverting == false) { return; }
            // The bar runs from 0 to 100 per checked row; finished rows count in full.
            progConvertAll.Value = (iSelectedCur * 100) + iProgressValue;
        }

        /// <summary>
        /// The engine stops after each job: the row at iSelectedCur is unchecked and the next one
        /// follows. After the last row, or after Cancel, the run is over; a stop that comes after
        /// that is ignored.
        /// </summary>
        public void OnConvertStop()
        {
            if (bConverting == false) { return; }
            if (oBatchEncoder.bAbortConvert == true)
            {
                ConvertDone();
                return;
            }
            object item = convertItems[iSelectedCur];
            if (item is VideoFileListData.VideoFileListItem) { (item as VideoFileListData.VideoFileListItem).IsSelected = false; }
            else { (item as VideoDVDListData.VideoDVDListItem).IsSelected = false; }
            iSelectedCur++;
            if (iSelectedCur >= iSelectedAll)
            {
                ConvertDone();
                return;
            }
            ShowConvertRow();
        }

        private void ConvertDone()
        {
            bConverting = false;
            mainWindow.g_bConvertVideo = false;
            progConvertAll.Value = iSelectedCur * 100;
            txtConvertStatus.Text = ReadText(@"/iCon/Convert/Progress/@TXT_INFO_DONE");
            btnConvertDone.Visibility = Visibility.Visible;
            btnCancelConvert.Visibility = Visibility.Hidden;
        }

        private void btnCancelConvert_Click(object sender, RoutedEventArgs e)
        {
            // Abort makes the engine stop, which ends the run in OnConvertStop; ConvertDone is
            // called here as well for an engine that reports its stop later or not at all.
            oBatchEncoder.Abort();
            ConvertDone();
            btnConvertDone_Click(null, null);
        }

        private void btnConvertDone_Click(object sender, RoutedEventArgs e)
        {
            gridList.Visibility = Visibility.Visible;
            gridConvert.Visibility = Visibility.Hidden;
        }
    }
}
