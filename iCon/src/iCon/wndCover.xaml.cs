/*
 * Lets the user pick a cover image for the rows selected in whichever list the main window
 * currently shows. The constructor reads metadata from the first selected row to build a search
 * string, then starts a BackgroundWorker that asks CFreedb.searchCoverLink for image links. When
 * the worker finishes, the completion handler shows up to nine of the links as thumbnails. On OK
 * the chosen image, either downloaded from a result or picked from disk, is scaled into the main
 * window's cover folder, and its path is written to CoverLink on every selected row before the
 * dialog closes. sCurSearchString and coverList are shared between the UI thread and the worker,
 * and SearchCover sets both before starting it.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;

using System.ComponentModel;

using System.Windows;
using System.Windows.Resources;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging; 
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Threading;

using System.Windows.Forms;
using System.Xml;

namespace iCon
{
    /// <summary>
    /// Interaction logic for wndCover.xaml
    /// </summary>
    public partial class wndCover : Window
    {
        /// <summary>
        /// Looked up from Application.Current.MainWindow. The constructor and OK handler both read
        /// its list views and g_sCoverPath, so this dialog works only while that window is a
        /// Window1.
        /// </summary>
        private Window1 mainWindow;

        private CFreedb freedb;
        /// <summary>
        /// Filled on the worker thread and read in the completion handler. SearchCover replaces it
        /// before each run.
        /// </summary>
        private ArrayList coverList;

        private string sCurSearchString;
        /// <summary>
        /// Set only by btnFromFile_Click. While null, OK takes the cover from the selected search
        /// result instead.
        /// </summary>
        private string sCurCoverPath;

        /// <summary>
        /// Created on the UI thread, so its RunWorkerCompleted handler runs back on the UI thread
        /// and may touch controls.
        /// </summary>
        BackgroundWorker bgCoversearch = new BackgroundWorker();

        /// <summary>
        /// The part before "|" is the label shown in the file dialog. The part after it is the
        /// pattern list that filters files.
        /// </summary>
        string stdFileFilter = "*.jpg, *.jpeg|*.jpg;*.jpeg";

        public wndCover()
        {
            this.InitializeComponent();

            mainWindow = System.Windows.Application.Current.MainWindow as Window1;
            this.Owner = mainWindow;

            freedb = new CFreedb();

            bgCoversearch.DoWork += bgCoversearch_DoWork;
            bgCoversearch.RunWorkerCompleted += bgCoversearch_RunWorkerCompleted;

            string metaFileName = null;
            string metaTitle = null;
            string metaArtist = null;
            string metaAlbum = null;

            // Exactly one of the audio or video controls is inspected. Within it the checks are
            // separate ifs, so if more than one list were visible the last one would supply the
            // metadata.
            if (mainWindow.ucConvertAudio.Visibility == Visibility.Visible) 
            {
                if (mainWindow.ucConvertAudio.listViewAudioFiles.Visibility == Visibility.Visible)
                {
                    // With no selected row the constructor returns at once, leaving the search box
                    // empty and starting no search.
                    if (mainWindow.ucConvertAudio.listViewAudioFiles.SelectedItems.Count <= 0)
                    {
                        return;
                    }
                    // Reads back the first selected object through its index in Items, then casts
                    // it to the row type that list holds.
                    int iFIndex = mainWindow.ucConvertAudio.listViewAudioFiles.Items.IndexOf(mainWindow.ucConvertAudio.listViewAudioFiles.SelectedItems[0]);

                    AudioFileListData.AudioFileListItem item = mainWindow.ucConvertAudio.listViewAudioFiles.Items[iFIndex] as AudioFileListData.AudioFileListItem;
                    metaFileName = item.FileName;
                    metaTitle = item.MetaTitle;
                    metaArtist = item.MetaArtist;
                    metaAlbum = item.MetaAlbum;
                }
                if (mainWindow.ucConvertAudio.listViewAudioCD.Visibility == Visibility.Visible)
                {
                    if (mainWindow.ucConvertAudio.listViewAudioCD.SelectedItems.Count <= 0)
                    {
                        return;
                    }
                    int iFIndex = mainWindow.ucConvertAudio.listViewAudioCD.Items.IndexOf(mainWindow.ucConvertAudio.listViewAudioCD.SelectedItems[0]);

                    AudioFileListData.AudioFileListItem item = mainWindow.ucConvertAudio.listViewAudioCD.Items[iFIndex] as AudioFileListData.AudioFileListItem;
                    metaFileName = item.FileName;
                    metaTitle = item.MetaTitle;
                    metaArtist = item.MetaArtist;
                    metaAlbum = item.MetaAlbum;
                }
                if (mainWindow.ucConvertAudio.listViewAudioDVD.Visibility == Visibility.Visible)
                {
                    if (mainWindow.ucConvertAudio.listViewAudioDVD.SelectedItems.Count <= 0)
                    {
                        return;
                    }
                    int iFIndex = mainWindow.ucConvertAudio.listViewAudioDVD.Items.IndexOf(mainWindow.ucConvertAudio.listViewAudioDVD.SelectedItems[0]);

                    // The audio DVD list holds VideoDVDListItem rows, unlike the other two audio
                    // lists.
                    VideoDVDListData.VideoDVDListItem item = mainWindow.ucConvertAudio.listViewAudioDVD.Items[iFIndex] as VideoDVDListData.VideoDVDListItem;
                    metaFileName = item.FileName;
                    metaTitle = item.MetaTitle;
                    metaArtist = item.MetaArtist;
                    metaAlbum = item.MetaAlbum;
                }
            }
            else
            {
                if (mainWindow.ucConvertVideo.listViewVideoFiles.Visibility == Visibility.Visible) 
                {
                    if (mainWindow.ucConvertVideo.listViewVideoFiles.SelectedItems.Count <= 0)
                    {
                        return;
                    }
                    int iFIndex = mainWindow.ucConvertVideo.listViewVideoFiles.Items.IndexOf(mainWindow.ucConvertVideo.listViewVideoFiles.SelectedItems[0]);

                    VideoFileListData.VideoFileListItem item = mainWindow.ucConvertVideo.listViewVideoFiles.Items[iFIndex] as VideoFileListData.VideoFileListItem;
                    metaFileName = item.FileName;
                    metaTitle = item.MetaTitle;
                    metaArtist = item.MetaArtist;
                    metaAlbum = item.MetaAlbum;
                }
                if (mainWindow.ucConvertVideo.listViewVideoDVD.Visibility == Visibility.Visible) 
                {
                    if (mainWindow.ucConvertVideo.listViewVideoDVD.SelectedItems.Count <= 0)
                    {
                        return;
                    }
                    int iFIndex = mainWindow.ucConvertVideo.listViewVideoDVD.Items.IndexOf(mainWindow.ucConvertVideo.listViewVideoDVD.SelectedItems[0]);

                    VideoDVDListData.VideoDVDListItem item = mainWindow.ucConvertVideo.listViewVideoDVD.Items[iFIndex] as VideoDVDListData.VideoDVDListItem;
                    metaFileName = item.FileName;
                    metaTitle = item.MetaTitle;
                    metaArtist = item.MetaArtist;
                    metaAlbum = item.MetaAlbum;
                }
            }

            // Artist plus album is preferred, then artist plus title. For example artist "A" with
            // album "B" gives "A B". If an artist is set but album and title are both empty, the
            // string stays null and no search starts. Without an artist the file name is used.
            if (metaArtist != null && metaArtist.Length > 0)
            {
                if (metaAlbum != null && metaAlbum.Length > 0)
                {
                    sCurSearchString = metaArtist + " " + metaAlbum;
                }
                else if (metaTitle != null && metaTitle.Length > 0)
                {
                    sCurSearchString = metaArtist + " " + metaTitle;
                }
            }
            else
            {
                sCurSearchString = metaFileName;
            }

            // SearchCover reads the text box again, so the initial search uses this text,
            // including any value the box normalises it to.
            txtSearchString.Text = sCurSearchString;
            // OK stays disabled until a thumbnail is selected.
            btnOK.IsEnabled = false;
            this.SearchCover();
        }

        private void SearchCover()
        {
            // A search requested while one is running is dropped, not queued.
            if (bgCoversearch.IsBusy)
            {
                return;
            }
            // A new list is made before the worker starts, so old results never mix with new ones.
            coverList = new ArrayList();

            // Any exception from clearing the result list is swallowed, and the search continues
            // with an empty list.
            try
            {
                SearchResultList.Items.Clear();
            }
            catch { }

            sCurSearchString = txtSearchString.Text;
            // An empty or null search string stops here, before the animation is shown.
            if (sCurSearchString == null || sCurSearchString.Length <= 0)
            {
                return;
            }

            searchAnimation.Visibility = Visibility.Visible;
            bgCoversearch.RunWorkerAsync();
        }

        private void bgCoversearch_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. An exception from the search, or a null array reaching
            // foreach, ends the run with e.Error set.
            string[] coverLinkArray = freedb.searchCoverLink(sCurSearchString);
            foreach (string coverLink in coverLinkArray)
            {
                coverList.Add(coverLink);
            }
        }

        private void bgCoversearch_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            searchAnimation.Visibility = Visibility.Hidden;

            // A failed search (no connection, server error) shows the text of a search without
            // results; coverList is still empty then.
            if (e.Error != null)
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(AppDomain.CurrentDomain.BaseDirectory + "iCon.xml");
                new wndMessage(xmlDoc.DocumentElement.SelectSingleNode("/iCon/Search/@TXT_NORESULTS").Value).ShowDialog();
                return;
            }

            int i = 0;
            CoverContainer.UserControl1 tmpImgContainer;
            // Only the first nine links are shown, since i counts 0 to 8. Each BitmapImage loads
            // its picture from the link itself.
            foreach (string coverLink in coverList)
            {
                if (i >= 9)
                {
                    break;
                }
                tmpImgContainer = new CoverContainer.UserControl1();
                tmpImgContainer.MovieThumb.Source = new BitmapImage(new Uri(coverLink));
                // FileLink keeps the original address so OK can download the full image later.
                tmpImgContainer.FileLink = coverLink;
                SearchResultList.Items.Add(tmpImgContainer);
                i++;
            }
        }

        public void btnStartSearch_Click(object sender, RoutedEventArgs e)
        {
            // An empty box is ignored here as well as in SearchCover.
            if (txtSearchString.Text.Length == 0)
            {
                return;
            }
           SearchCover();
        }

        private void txtSearchString_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (txtSearchString.Text.Length == 0)
            {
                return;
            }

            // Only the Return key starts a search. Other keys just edit the text.
            if (e.Key == Key.Return)
            {
                SearchCover();
            }
        }

        private void SearchResultList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Enabled on any selection change. OK itself still checks that something is selected.
            btnOK.IsEnabled = true;
        }

        private void SearchResultList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // btnOK_Click does not use its sender or args, so passing null is enough.
            btnOK_Click(null, null);
        }

        private void btnFromFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFile = new OpenFileDialog();
            openFile.Multiselect = false;
            openFile.Filter = stdFileFilter;

            // Cancelling the file dialog leaves sCurCoverPath unchanged and does nothing more.
            if (openFile.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            // Once set, this path takes priority over the search results in btnOK_Click, which is
            // called next.
            sCurCoverPath = openFile.FileName;
            btnOK_Click(null, null);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string localCoverFileLink = null;
            if (sCurCoverPath == null)
            {
                if (SearchResultList.SelectedItems.Count <= 0)
                {
                    return;
                }
                // Only the first selected thumbnail is used for the cover.
                int iFIndex = SearchResultList.Items.IndexOf(SearchResultList.SelectedItems[0]);
                CoverContainer.UserControl1 item = SearchResultList.Items[iFIndex] as CoverContainer.UserControl1;

                WebClient webClient = new WebClient();
                try
                {
                    // load jpg to the cover cache folder
                    // g_sCoverPath is joined without a separator, so it must end in one.
                    // GetRandomFileName already carries an extension, which gives names like
                    // "k3x9q2ab.d4f.jpg".
                    localCoverFileLink = mainWindow.g_sCoverPath + System.IO.Path.GetRandomFileName() + ".jpg";

                    webClient.DownloadFile(item.FileLink, localCoverFileLink);
                }
                catch
                {
                    // A failed download sets no cover: the link is reported and the dialog stays
                    // open for another result.
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(AppDomain.CurrentDomain.BaseDirectory + "iCon.xml");
                    new wndMessage(xmlDoc.DocumentElement.SelectSingleNode("/iCon/Messages/@TXT_INVALID_LINK").Value).ShowDialog();
                    return;
                }
                finally
                {
                    webClient.Dispose();
                }
            }
            else
            {
                localCoverFileLink = sCurCoverPath;
            }

            try
            {
                // A second random name is used for the scaled copy, so the conversion never writes
                // onto its own input.
                string outFilePath= mainWindow.g_sCoverPath + System.IO.Path.GetRandomFileName() + ".jpg"; ;
                // Scales the image to 200 by 200 and saves it as JPEG at outFilePath.
                PicConverter picConverter = new PicConverter(null, localCoverFileLink, outFilePath, 200, 200,
                    System.Drawing.Imaging.ImageFormat.Jpeg, 0, false, true, false, false);
                picConverter.saveImageAs();

                // Reached only if saving succeeded. Otherwise the catch below leaves
                // localCoverFileLink at the downloaded or chosen file, so that unscaled image
                // becomes the cover.
                localCoverFileLink = outFilePath;
            }
            catch { }

            // Set the cover in list item
            if (mainWindow.ucConvertAudio.Visibility == Visibility.Visible) 
            {
                // Mirrors the list selection in the constructor, but here every selected row
                // receives the cover, not just the first.
                if (mainWindow.ucConvertAudio.listViewAudioFiles.Visibility == Visibility.Visible) 
                {
                    if (mainWindow.ucConvertAudio.listViewAudioFiles.SelectedItems.Count <= 0)
                    {
                        // If the visible list has lost its selection, OK returns without closing,
                        // and the file already prepared stays in the cover folder.
                        return;
                    }
                    int iSelectedCount = mainWindow.ucConvertAudio.listViewAudioFiles.SelectedItems.Count;
                    for (int i = 0; i < iSelectedCount; i++)
                    {
                        // Each selected object is found in Items and read back, so every selected
                        // row gets the same path.
                        int iFIndex = mainWindow.ucConvertAudio.listViewAudioFiles.Items.IndexOf(mainWindow.ucConvertAudio.listViewAudioFiles.SelectedItems[i]);
                        AudioFileListData.AudioFileListItem item = mainWindow.ucConvertAudio.listViewAudioFiles.Items[iFIndex] as AudioFileListData.AudioFileListItem;
                        item.CoverLink = localCoverFileLink;
                    }
                }
                if (mainWindow.ucConvertAudio.listViewAudioCD.Visibility == Visibility.Visible)
                {
                    if (mainWindow.ucConvertAudio.listViewAudioCD.SelectedItems.Count <= 0)
                    {
                        return;
                    }
                    int iSelectedCount = mainWindow.ucConvertAudio.listViewAudioCD.SelectedItems.Count;
                    for (int i = 0; i < iSelectedCount; i++)
                    {
                        int iFIndex = mainWindow.ucConvertAudio.listViewAudioCD.Items.IndexOf(mainWindow.ucConvertAudio.listViewAudioCD.SelectedItems[i]);
                        AudioFileListData.AudioFileListItem item = mainWindow.ucConvertAudio.listViewAudioCD.Items[iFIndex] as AudioFileListData.AudioFileListItem;
                        item.CoverLink = localCoverFileLink;
                    }
                }
                if (mainWindow.ucConvertAudio.listViewAudioDVD.Visibility == Visibility.Visible)
                {
                    if (mainWindow.ucConvertAudio.listViewAudioDVD.SelectedItems.Count <= 0)
                    {
                        return;
                    }
                    int iSelectedCount = mainWindow.ucConvertAudio.listViewAudioDVD.SelectedItems.Count;
                    for (int i = 0; i < iSelectedCount; i++)
                    {
                        int iFIndex = mainWindow.ucConvertAudio.listViewAudioDVD.Items.IndexOf(mainWindow.ucConvertAudio.listViewAudioDVD.SelectedItems[i]);
                        VideoDVDListData.VideoDVDListItem item = mainWindow.ucConvertAudio.listViewAudioDVD.Items[iFIndex] as VideoDVDListData.VideoDVDListItem;
                        item.CoverLink = localCoverFileLink;
                    }
                }
            }
            else
            {
                if (mainWindow.ucConvertVideo.listViewVideoFiles.Visibility == Visibility.Visible) 
                {
                    if (mainWindow.ucConvertVideo.listViewVideoFiles.SelectedItems.Count <= 0)
                    {
                        return;
                    }
                    int iSelectedCount = mainWindow.ucConvertVideo.listViewVideoFiles.SelectedItems.Count;
                    for (int i = 0; i < iSelectedCount; i++)
                    {
                        int iFIndex = mainWindow.ucConvertVideo.listViewVideoFiles.Items.IndexOf(mainWindow.ucConvertVideo.listViewVideoFiles.SelectedItems[i]);
                        VideoFileListData.VideoFileListItem item = mainWindow.ucConvertVideo.listViewVideoFiles.Items[iFIndex] as VideoFileListData.VideoFileListItem;
                        item.CoverLink = localCoverFileLink;
                    }
                }
                if (mainWindow.ucConvertVideo.listViewVideoDVD.Visibility == Visibility.Visible)
                {
                    if (mainWindow.ucConvertVideo.listViewVideoDVD.SelectedItems.Count <= 0)
                    {
                        return;
                    }
                    int iSelectedCount = mainWindow.ucConvertVideo.listViewVideoDVD.SelectedItems.Count;
                    for (int i = 0; i < iSelectedCount; i++)
                    {
                        int iFIndex = mainWindow.ucConvertVideo.listViewVideoDVD.Items.IndexOf(mainWindow.ucConvertVideo.listViewVideoDVD.SelectedItems[i]);
                        VideoDVDListData.VideoDVDListItem item = mainWindow.ucConvertVideo.listViewVideoDVD.Items[iFIndex] as VideoDVDListData.VideoDVDListItem;
                        item.CoverLink = localCoverFileLink;
                    }
                }
            }

            // The worker is released before the dialog closes. It is left null, and nothing here
            // checks for that afterwards.
            bgCoversearch.Dispose();
            bgCoversearch = null;

            // Setting DialogResult closes the dialog and gives true to the caller of ShowDialog.
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            bgCoversearch.Dispose();
            bgCoversearch = null;

            // Cancel writes nothing to the list rows. A file already downloaded would stay in the
            // cover folder.
            this.DialogResult = false;
        }
    }
}
