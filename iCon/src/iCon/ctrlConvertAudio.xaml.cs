using System;
using System.IO;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace iCon
{
    /// <summary>
    /// Interaction logic for ctrlConvertAudio.xaml
    /// </summary>
    public partial class ctrlConvertAudio : UserControl
    {
        private Window1 mainWindow;
        /// <summary>
        /// Null until InitControl could create the licensed engine; Convert stays disabled until
        /// then.
        /// </summary>
        private AudioEncoder audioEncoder = null;
        private String stdFileFilter = "*.mp3, *.m4a, *.wav, *.wma, *.aac, *.ogg|*.mp3;*.m4a;*.wav;*.wma;*.aac;*.ogg|*.*|*.*";
        private string stdUserFolder;
        private bool bConverting = false;
        /// <summary>
        /// The rows queued for the running conversion, in job order, so the encoder's
        /// iCurrentConvertIndex points into it. Holds AudioFileListItem or VideoDVDListItem rows.
        /// </summary>
        private ArrayList convertItems = new ArrayList();

        public ctrlConvertAudio()
        {
            InitializeComponent();
            mainWindow = Application.Current.MainWindow as Window1;

            // iCon.xml load
            string sExecPath = System.AppDomain.CurrentDomain.BaseDirectory;
            sExecPath = sExecPath + @"iCon.xml";
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(sExecPath);
            XmlElement iCon = xmlDoc.DocumentElement;
            XmlNode nodeAttributeRet;

            // columns
            nodeAttributeRet = iCon.SelectSingleNode(@"/iCon/Convert/List/@HEADER_NAME");
            lvFilesNameHeader.Header = nodeAttributeRet.Value;
            lvCDNameHeader.Header = nodeAttributeRet.Value;
            lvDVDNameHeader.Header = nodeAttributeRet.Value;
            nodeAttributeRet = iCon.SelectSingleNode(@"/iCon/Convert/List/@HEADER_FORMAT");
            lvFilesFormatHeader.Header = nodeAttributeRet.Value;
            lvCDFormatHeader.Header = nodeAttributeRet.Value;
        }

        /// <summary>
        /// Formats and output folder come first: the engine is created last, and where its licence
        /// is refused the exception goes to the caller with the rest of the tab working and only
        /// Convert disabled.
        /// </summary>
        public void InitControl()
        {
            FillFormats(comboFormat, @"Profiles\Audio\");
            // Runs comboFormat_SelectionChanged, which shows the profile's details.
            comboFormat.SelectedIndex = 0;

            // output folder, with the trailing backslash that the encoder appends file names to
            stdUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            string sLastChar = stdUserFolder.Remove(0, stdUserFolder.Length - 1);
            if (sLastChar != "\\")
            {
                stdUserFolder = stdUserFolder + @"\";
            }
            TextboxConvertPath.Text = stdUserFolder;

            audioEncoder = new AudioEncoder();
            btnConvert.IsEnabled = true;
        }

        /// <summary>
        /// One entry per profile file of a folder beside the exe, its text the format's name and
        /// its Tag the file's path. The video tab uses it too.
        /// </summary>
        public static void FillFormats(ComboBox comboFormat, string sProfileFolder)
        {
            string[] aProfiles = Directory.GetFiles(System.AppDomain.CurrentDomain.BaseDirectory + sProfileFolder, "*.xml");
            Array.Sort(aProfiles);
            foreach (string sProfileFile in aProfiles)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = System.IO.Path.GetFileNameWithoutExtension(sProfileFile);
                cbi.Tag = sProfileFile;
                comboFormat.Items.Add(cbi);
            }
        }

        private void comboFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SyncAudioProfile();
        }

        /// <summary>
        /// Re-reads the selected profile and shows its quality, channels, bitrate and sample rate
        /// beside the combo. wndAudioSettings calls this after it saved the profile.
        /// </summary>
        public void SyncAudioProfile()
        {
            ComboBoxItem cbi = comboFormat.SelectedItem as ComboBoxItem;
            if (cbi == null)
            {
                return;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load((string)cbi.Tag);
            XmlElement root = doc.DocumentElement;
            // Only the first encoder counts, as in wndAudioSettings.
            XmlNode node = root.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders").FirstChild;

            int nQuality = System.Convert.ToInt32(root.SelectSingleNode("m_CmDevice/@dwDescrSID").Value, 10);
            string sChannelMode = node.SelectSingleNode("eStereoMode/@dwUserChoice").Value;
            string[] aBitrates = node.SelectSingleNode("vBitrate/@vlValues").Value.Split(';');
            int nBitrate = System.Convert.ToInt32(node.SelectSingleNode("vBitrate/@lUserChoice").Value, 10);
            string[] aSamplerates = node.SelectSingleNode("vSampletrate/@vlValues").Value.Split(';');
            int nSamplerate = System.Convert.ToInt32(node.SelectSingleNode("vSampletrate/@lUserChoice").Value, 10);

            // iCon.xml load
            string sExecPath = System.AppDomain.CurrentDomain.BaseDirectory;
            sExecPath = sExecPath + @"iCon.xml";
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(sExecPath);
            XmlElement iCon = xmlDoc.DocumentElement;
            string[] aQualityNames = iCon.SelectSingleNode(@"/iCon/Convert/Audio/@QUALITY_NAMES").Value.Split(';');
            string[] aChannelNames = iCon.SelectSingleNode(@"/iCon/Convert/Audio/@CHANNEL_NAMES").Value.Split(';');

            // "3" is mono, anything else stereo, as wndAudioSettings reads it.
            string sChannels = aChannelNames[1];
            if (sChannelMode == "3")
            {
                sChannels = aChannelNames[0];
            }
            txtFormatInfo.Text = aQualityNames[nQuality] + ", " + sChannels + ", " + aBitrates[nBitrate] + " kbit/s, " + aSamplerates[nSamplerate] + " Hz";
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

        /// <summary>
        /// Shows one of the three lists. wndCover and Convert work on the visible one; CD lookup is
        /// offered only with the CD list.
        /// </summary>
        private void ShowList(ListView listView)
        {
            listViewAudioFiles.Visibility = Visibility.Collapsed;
            listViewAudioCD.Visibility = Visibility.Collapsed;
            listViewAudioDVD.Visibility = Visibility.Collapsed;
            listView.Visibility = Visibility.Visible;
            btnCDLookup.Visibility = (listView == listViewAudioCD) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void btnShowFiles_Click(object sender, RoutedEventArgs e)
        {
            ShowList(listViewAudioFiles);
        }

        private void btnShowCD_Click(object sender, RoutedEventArgs e)
        {
            ShowList(listViewAudioCD);
        }

        private void btnShowDVD_Click(object sender, RoutedEventArgs e)
        {
            ShowList(listViewAudioDVD);
        }

        private void btnAddFiles_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Multiselect = true;
            openFileDialog.Filter = stdFileFilter;
            if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            foreach (string sInputFile in openFileDialog.FileNames)
            {
                AudioFileListData.AudioFileListItem audioItem = new AudioFileListData.AudioFileListItem();
                audioItem.FileName = System.IO.Path.GetFileNameWithoutExtension(sInputFile);
                audioItem.FileLink = sInputFile;
                audioItem.FileFormat = System.IO.Path.GetExtension(sInputFile).TrimStart('.').ToUpper();
                audioItem.IsSelected = true;
                (listViewAudioFiles.ItemsSource as ObservableCollection<AudioFileListData.AudioFileListItem>).Add(audioItem);
            }
            ShowList(listViewAudioFiles);
        }

        /// <summary>
        /// Lists the tracks of the first ready CD drive, replacing the CD list. The encoder takes
        /// the track number from the "TrackNN.cda" name.
        /// </summary>
        private void btnAddCD_Click(object sender, RoutedEventArgs e)
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType == DriveType.CDRom && drive.IsReady)
                {
                    string[] aTrackFiles = Directory.GetFiles(drive.RootDirectory.FullName, "Track*.cda");
                    // Track01, Track02, ... so the rows are in track order for the CD lookup.
                    Array.Sort(aTrackFiles);
                    ObservableCollection<AudioFileListData.AudioFileListItem> cdList = listViewAudioCD.ItemsSource as ObservableCollection<AudioFileListData.AudioFileListItem>;
                    cdList.Clear();
                    foreach (string sTrackFile in aTrackFiles)
                    {
                        AudioFileListData.AudioFileListItem audioItem = new AudioFileListData.AudioFileListItem();
                        audioItem.FileName = System.IO.Path.GetFileNameWithoutExtension(sTrackFile);
                        audioItem.FileLink = sTrackFile;
                        audioItem.FileFormat = "CDA";
                        audioItem.IsSelected = true;
                        cdList.Add(audioItem);
                    }
                    ShowList(listViewAudioCD);
                    return;
                }
            }
            ShowMessage(@"/iCon/Convert/Audio/@TXT_NO_AUDIO_CD");
        }

        private void btnAddDVD_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog openFolderDialog = new System.Windows.Forms.FolderBrowserDialog();
            openFolderDialog.ShowNewFolderButton = false;
            if (openFolderDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            AddDVDTitles(openFolderDialog.SelectedPath, listViewAudioDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>);
            ShowList(listViewAudioDVD);
        }

        /// <summary>
        /// Adds one checked row per title set (VTS_nn_0.IFO) of a VIDEO_TS folder: iTitle nn,
        /// FileName "Title nn", FileLink the folder. Everything else a DVD drive would report stays
        /// at the item's defaults. The video tab uses it too.
        /// </summary>
        public static void AddDVDTitles(string sVideoTsPath, ObservableCollection<VideoDVDListData.VideoDVDListItem> list)
        {
            string[] aIfoFiles = Directory.GetFiles(sVideoTsPath, "VTS_??_0.IFO");
            Array.Sort(aIfoFiles);
            foreach (string sIfoFile in aIfoFiles)
            {
                // "VTS_03_0.IFO" gives "03".
                string sTitle = System.IO.Path.GetFileName(sIfoFile).Substring(4, 2);
                VideoDVDListData.VideoDVDListItem dvdItem = new VideoDVDListData.VideoDVDListItem();
                dvdItem.iTitle = System.Convert.ToInt32(sTitle, 10);
                dvdItem.FileName = "Title " + sTitle;
                dvdItem.FileLink = sVideoTsPath;
                dvdItem.IsSelected = true;
                list.Add(dvdItem);
            }
        }

        private void btnAudioSettings_Click(object sender, RoutedEventArgs e)
        {
            ComboBoxItem cbi = comboFormat.SelectedItem as ComboBoxItem;
            if (cbi == null)
            {
                return;
            }
            // Its OK saves the profile and calls SyncAudioProfile.
            wndAudioSettings dlgAudioSettings = new wndAudioSettings((string)cbi.Tag);
            dlgAudioSettings.ShowDialog();
        }

        private void btnCover_Click(object sender, RoutedEventArgs e)
        {
            // Sets the cover of the selected rows of the visible list.
            wndCover dlgCover = new wndCover();
            dlgCover.ShowDialog();
        }

        /// <summary>
        /// Looks the CD up in the CD database and writes artist, album and the track titles (in
        /// track order) to the CD rows.
        /// </summary>
        private void btnCDLookup_Click(object sender, RoutedEventArgs e)
        {
            ObservableCollection<AudioFileListData.AudioFileListItem> cdList = listViewAudioCD.ItemsSource as ObservableCollection<AudioFileListData.AudioFileListItem>;
            string[] aCdaFiles = new string[cdList.Count];
            for (int i = 0; i < cdList.Count; i++)
            {
                aCdaFiles[i] = cdList[i].FileLink;
            }
            Freedb2.FreedbClient freedbClient = new Freedb2.FreedbClient();
            Freedb2.QueryResultCollection results = null;
            string sQuery = new CFreedb().getQueryString(aCdaFiles);
            if (sQuery != null)
            {
                results = freedbClient.Query(sQuery);
            }
            if (results == null || results.Count <= 0)
            {
                ShowMessage(@"/iCon/Convert/Audio/@TXT_NO_CD_MATCH");
                return;
            }

            Freedb2.QueryResult result = results[0];
            // Several matches: the user picks one.
            if (results.Count > 1)
            {
                wndSelectCD dlgSelectCD = new wndSelectCD(results);
                if (dlgSelectCD.ShowDialog() != true)
                {
                    return;
                }
                // The dialog is accepted only with an entry selected.
                result = dlgSelectCD.listboxCDEntries.SelectedItem as Freedb2.QueryResult;
                if (result == null)
                {
                    return;
                }
            }

            Freedb2.CDEntry entry = freedbClient.Read(result);
            for (int i = 0; i < cdList.Count; i++)
            {
                cdList[i].MetaArtist = entry.Artist;
                cdList[i].MetaAlbum = entry.Album;
                if (i < entry.Tracks.Count)
                {
                    cdList[i].MetaTitle = entry.Tracks[i];
                }
            }
        }

        private void btnTargetPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.SelectedPath = stdUserFolder;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                String sConvertPath = dialog.SelectedPath;
                // Keeps the trailing backslash that the encoder's output path concatenation
                // relies on.
                String sPathTemp = sConvertPath.Remove(0, sConvertPath.Length - 1);
                if (sPathTemp != "\\")
                {
                    sConvertPath += @"\";
                }
                TextboxConvertPath.Text = sConvertPath;
                btnTargetPath.ToolTip = sConvertPath;
            }
        }

        private void ShowMessage(string sXPath)
        {
            // iCon.xml load
            string sExecPath = System.AppDomain.CurrentDomain.BaseDirectory;
            sExecPath = sExecPath + @"iCon.xml";
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(sExecPath);
            XmlElement iCon = xmlDoc.DocumentElement;
            XmlNode nodeAttributeRet = iCon.SelectSingleNode(sXPath);
            wndMessage tempView = new wndMessage(nodeAttributeRet.Value);
            tempView.ShowDialog();
        }

        // start audio convert
        private void btnConvert_Click(object sender, RoutedEventArgs e)
        {
            // validate
            if (bConverting == true) { return; }

            // the checked rows of the visible list
            int iCount = 0;
            convertItems.Clear();
            if (listViewAudioDVD.Visibility == Visibility.Visible)
            {
                iCount = listViewAudioDVD.Items.Count;
                foreach (VideoDVDListData.VideoDVDListItem dvdItem in listViewAudioDVD.ItemsSource as ObservableCollection<VideoDVDListData.VideoDVDListItem>)
                {
                    if (dvdItem.IsSelected) { convertItems.Add(dvdItem); }
                }
            }
            else
            {
                ListView listView = listViewAudioFiles;
                if (listViewAudioCD.Visibility == Visibility.Visible)
                {
                    listView = listViewAudioCD;
                }
                iCount = listView.Items.Count;
                foreach (AudioFileListData.AudioFileListItem audioItem in listView.ItemsSource as ObservableCollection<AudioFileListData.AudioFileListItem>)
                {
                    if (audioItem.IsSelected) { convertItems.Add(audioItem); }
                }
            }

            if (iCount <= 0)
            {
                ShowMessage(@"/iCon/Messages/@TXT_NO_ENTRYS");
                return;
            }
            var dir = new DirectoryInfo(TextboxConvertPath.Text);
            if (!dir.Exists)
            {
                ShowMessage(@"/iCon/Messages/@TXT_INVALID_PATH");
                return;
            }
            if (convertItems.Count <= 0)
            {
                ShowMessage(@"/iCon/Messages/@TXT_NO_ENTRYS_SEL");
                return;
            }

            // profile
            string sProfilePath = (string)(comboFormat.SelectedItem as ComboBoxItem).Tag;
            string sProfile = File.ReadAllText(sProfilePath);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sProfile);
            string sFileExt = doc.DocumentElement.SelectSingleNode("m_CmFile/sFileExt/@defValue").Value;

            // view
            txtInfoFormat.Text = comboFormat.Text + " (" + txtFormatInfo.Text + ")";
            btnConvertDone.Visibility = Visibility.Hidden;
            btnCancelConvert.Visibility = Visibility.Visible;
            ShowStatus(@"/iCon/Convert/Progress/@TXT_INFO_WORKING");
            gridList.Visibility = Visibility.Hidden;
            gridConvert.Visibility = Visibility.Visible;

            // mode
            bConverting = true;
            mainWindow.g_bConvertAudio = true;

            // every checked row goes to the encoder, then one run converts them in order
            foreach (object item in convertItems)
            {
                AudioFileListData.AudioFileListItem audioItem = item as AudioFileListData.AudioFileListItem;
                if (audioItem != null)
                {
                    audioEncoder.AddAudioFile(this, audioItem.FileLink, audioItem.FileName, TextboxConvertPath.Text, sFileExt, sProfile,
                        audioItem.MetaTitle, audioItem.MetaArtist, audioItem.MetaAlbum, audioItem.MetaComment, 0, 0);
                }
                else
                {
                    VideoDVDListData.VideoDVDListItem dvdItem = item as VideoDVDListData.VideoDVDListItem;
                    audioEncoder.AddAudioDVD(this, dvdItem.FileLink, dvdItem.iTitle, TextboxConvertPath.Text, dvdItem.lStartTime, dvdItem.lDuration,
                        dvdItem.iSelectedLanguage, dvdItem.iSelectedSubpicture, dvdItem.FileName, sFileExt, sProfile, dvdItem.dCutStartPosition, dvdItem.dCutStopPosition);
                }
            }
            audioEncoder.iCurrentConvertIndex = 0;
            audioEncoder.sCurrentInputFile = GetConvertInputFile(0);
            ShowConvertRow();
            // The engine may raise its events inside Run, so everything is set before it.
            audioEncoder.Run();
        }

        /// <summary>
        /// Shows the row at the encoder's iCurrentConvertIndex as the one being converted.
        /// </summary>
        private void ShowConvertRow()
        {
            int iIndex = audioEncoder.iCurrentConvertIndex;
            txtInfoFile.Text = (iIndex + 1) + " / " + convertItems.Count + ", " + System.IO.Path.GetFileName(audioEncoder.sCurrentInputFile);
            progConvertCurrent.Value = 0;
            progConvertAll.Value = (iIndex * 100) / convertItems.Count;
            txtConvertAll.Text = (int)progConvertAll.Value + "%";
        }

        /// <summary>
        /// The input of the queued row at iIndex, or null past the last one.
        /// </summary>
        public string GetConvertInputFile(int iIndex)
        {
            if (iIndex < 0 || iIndex >= convertItems.Count)
            {
                return null;
            }
            AudioFileListData.AudioFileListItem audioItem = convertItems[iIndex] as AudioFileListData.AudioFileListItem;
            if (audioItem != null)
            {
                return audioItem.FileLink;
            }
            return (convertItems[iIndex] as VideoDVDListData.VideoDVDListItem).FileLink;
        }

        /// <summary>
        /// Progress in percent of the row at the encoder's iCurrentConvertIndex.
        /// </summary>
        public void OnConvertProgress(int iProgressValue)
        {
            if (bConverting == false) { return; }
            int iIndex = audioEncoder.iCurrentConvertIndex;
            progConvertCurrent.Value = iProgressValue;
            // Each row counts 100 of 100 * count: with 4 rows and row 2 at 40 the whole is 35%.
            progConvertAll.Value = ((iIndex * 100) + iProgressValue) / convertItems.Count;
            txtConvertAll.Text = (int)progConvertAll.Value + "%";
        }

        /// <summary>
        /// The row before the encoder's iCurrentConvertIndex has ended: it is unchecked, as the
        /// download tab does with finished rows. After the last row, or after Cancel, the run is
        /// over; a stop that comes after that is ignored.
        /// </summary>
        public void OnConvertStop()
        {
            if (bConverting == false) { return; }
            if (audioEncoder.bAbortConvert == true)
            {
                ConvertDone();
                return;
            }
            int iIndex = audioEncoder.iCurrentConvertIndex;
            AudioFileListData.AudioFileListItem audioItem = convertItems[iIndex - 1] as AudioFileListData.AudioFileListItem;
            if (audioItem != null)
            {
                audioItem.IsSelected = false;
            }
            else
            {
                (convertItems[iIndex - 1] as VideoDVDListData.VideoDVDListItem).IsSelected = false;
            }
            if (iIndex >= convertItems.Count)
            {
                ConvertDone();
                return;
            }
            ShowConvertRow();
        }

        private void ConvertDone()
        {
            ShowStatus(@"/iCon/Convert/Progress/@TXT_INFO_DONE");
            txtInfoFile.Text = "";
            btnConvertDone.Visibility = Visibility.Visible;
            btnCancelConvert.Visibility = Visibility.Hidden;
            bConverting = false;
            mainWindow.g_bConvertAudio = false;
        }

        private void ShowStatus(string sXPath)
        {
            // iCon.xml load
            string sExecPath = System.AppDomain.CurrentDomain.BaseDirectory;
            sExecPath = sExecPath + @"iCon.xml";
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(sExecPath);
            XmlElement iCon = xmlDoc.DocumentElement;
            txtConvertStatus.Text = iCon.SelectSingleNode(sXPath).Value;
        }

        private void btnCancelConvert_Click(object sender, RoutedEventArgs e)
        {
            // The run ends here; a stop the engine still raises finds bConverting false.
            audioEncoder.Abort();
            ConvertDone();
            gridList.Visibility = Visibility.Visible;
            gridConvert.Visibility = Visibility.Hidden;
        }

        private void btnOpenOutputPath_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(TextboxConvertPath.Text);
        }

        private void btnConvertDone_Click(object sender, RoutedEventArgs e)
        {
            gridList.Visibility = Visibility.Visible;
            gridConvert.Visibility = Visibility.Hidden;
        }
    }
}
