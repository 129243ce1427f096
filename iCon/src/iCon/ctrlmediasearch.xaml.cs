/*
 * Runs a keyword video search across the portals whose checkboxes are ticked and visible, one
 * portal at a time, and lists the results as thumbnails that can be played, queued for download,
 * copied or opened in a browser view. A click on start resets every checkbox Tag to 0.
 * ParseVideoSites then picks the first eligible portal, marks its Tag 1 and starts
 * WorkerSiteParser. DoWork queries the main window's search core on a pool thread and stores the
 * result in a field, and RunWorkerCompleted, back on the UI thread, adds a logo separator and
 * thumbnails and calls ParseVideoSites again until no portal is left. Checkbox states and the two
 * combo box indexes live under a Search registry key, read by InitControl and written by
 * CloseControl, while message texts come from iCon.xml beside the executable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Net;
using System.Windows.Threading;
using Microsoft.Win32;

using System.Reflection;
using System.Xml;
using System.Web;

namespace iCon
{
    /// <summary>
    /// Interaction logic for ctrlmediasearch.xaml
    /// </summary>
    public partial class ctrlMediaSearch : UserControl
    {
        /// <summary>
        /// Main window of the application, taken from Application.Current.MainWindow; it is null
        /// when that window is not a Window1. Nearly every handler here dereferences it for shared
        /// controls, the search core, the player buttons and the registry key path.
        /// </summary>
        private Window1 mainWindow;

        /// <summary>
        /// Single worker reused for every portal in a search. RunWorkerAsync is only called from
        /// ParseVideoSites, which runs again only from the completed handler or from a start that
        /// bSearching allows, so at most one portal query is in flight.
        /// </summary>
        private BackgroundWorker WorkerSiteParser = new BackgroundWorker();
        /// <summary>
        /// Set by a left-button release that bubbles up from an item, even one the item marked as
        /// handled, and cleared by the preview of the same release, so a double click only plays
        /// when the release came from a list item and not from the scroll area.
        /// </summary>
        private bool bItemClick = false;

        // HDX FlashVideos Core
        private HDX4VideoSites.VideoSites2.VideoSites2Core vsites2CorePlayer = null;
        /// <summary>
        /// Video item that the player core returned for the last played page; its first video entry
        /// supplies the stream URL.
        /// </summary>
        private HDX4VideoSites.VideoSites2.VideoItem2 vsites2PlayerItem = null;
        /// <summary>
        /// Stream URL of that first entry, before it is percent-encoded into the player address.
        /// </summary>
        private string vsites2PlayerUrl = null;
        /// <summary>
        /// Page URL (FileLink) of the item last sent to the player. btnAddURLtoDownload_Click
        /// queues this value, so it keeps pointing at the played item after the list selection
        /// changes.
        /// </summary>
        private string sCurPlayerUrl = null;
        /// <summary>
        /// Number of videos the most recently completed portal returned. It is reset to 0 at the
        /// start of each ParseVideoSites call and added to vpSearchResults unless the portal was
        /// flagged as not searchable.
        /// </summary>
        private int vpItemsPerPortal = 0;

        // ParserState
        private bool bParserCanceled = false;
        /// <summary>
        /// Search text captured when the search starts, so edits to the text box during a running
        /// search do not change the query for later portals.
        /// </summary>
        private string vpSearchString = null;
        /// <summary>
        /// Requested result count parsed from the count combo box; the per-portal search passes it
        /// as is, the type search passes a tenth of it.
        /// </summary>
        private int vpSearchCount = 0;
        /// <summary>
        /// Running total shown when the last portal finishes; portals flagged as not searchable add
        /// nothing to it.
        /// </summary>
        private int vpSearchResults = 0;

        /// <summary>
        /// True from a successful start until the portal chain ends or is canceled;
        /// btnStartSearch_Click returns at once while it is set.
        /// </summary>
        private bool bSearching = false;

        /// <summary>
        /// Identifies which portal the current worker run belongs to; RunWorkerCompleted uses it
        /// only to choose the logo, the separator name and the availability flag to check.
        /// </summary>
        enum ePORTAL_TYPE
        {
            NONE,
            YOUTUBE,
            MYVIDEO,
            CLIPFISH,
            IFILM,
            DAILYMOTION,
            BLIPTV,
            SEVENLOAD,
            GOOGLEVIDEO,
            YAHOO,
            METACAFE,
            MYSPACE,
            VIMEO,
            NICO,
            MT,
        };

        /// <summary>
        /// Set by ParseVideoSites right before each worker start and read by RunWorkerCompleted;
        /// NONE matches no branch there, so no separator would be added for it.
        /// </summary>
        ePORTAL_TYPE ePortal = ePORTAL_TYPE.NONE;

        // Portaltype - Specific VideoSearch
        HDX4VideoSites.VideoSites2.PortalType2 vsites2Portal = null;

        // Portalname - Specific VideoSearch
        string vsites2PortalName = null;

        // Defaultresult - All VideoSearches
        HDX4VideoSites.VideoSites2.VideoSearchByTypeResult2 vsites2Result = null;

        // Result - Portalspecific VideoSearch
        HDX4VideoSites.VideoSites2.VideoSearchResult2 vsites2PortalResult;

        // Youtube HD-VideoSearch
        bool vsites2HDSearch = false;

        /// <summary>
        /// Wires the worker handlers once, ticks every portal checkbox so that a first run without
        /// stored settings starts with all portals selected, and disables the start button until
        /// text is typed. Adding the event handlers a second time would make each query and each
        /// completion run twice.
        /// </summary>
        public ctrlMediaSearch()
        {
            this.InitializeComponent();

            mainWindow = System.Windows.Application.Current.MainWindow as Window1;

            // Create the background worker and register our two handlers:
            WorkerSiteParser.DoWork +=
                new DoWorkEventHandler(WorkerSiteParser_DoWork);
            WorkerSiteParser.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(WorkerSiteParser_RunWorkerCompleted);

            // Called directly with null arguments, which the handler does not use.
            portalMenuCheckAll_Click(null, null);

            // txtSearchString_TextChanged enables the button again once the box holds at least one
            // character.
            btnStartSearch.IsEnabled = false;

            this.SearchResultList.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(listItem_MouseLeftButtonUp), true);
            // The preview runs before the bubbling handler above, so bItemClick ends up true only
            // when the bubbling handler finds the release on a list item.
            this.SearchResultList.AddHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(listScroll_PreviewMouseLeftButtonUp));
        }


        // Helper

        bool IntToBool(int i)
        {
            // Any nonzero registry value counts as checked, for example 2 becomes true.
            if (i == 0) { return false; }
            else return true;
        }

        /// <summary>
        /// Writes true as 1 and false as 0, the values IntToBool reads back.
        /// </summary>
        int BoolToInt(bool b)
        {
            if (b == false) { return 0; }
            else return 1;
        }

        /// <summary>
        /// Must run after construction and before PlayerPlay, because it creates the player core
        /// that PlayerPlay uses. It restores the count, HD mode and portal checkboxes from the
        /// Search registry key. When the key or any value is missing, the resulting exception lands
        /// in the catch, which creates the key and writes the current control state. Values are
        /// applied one by one, so a value missing halfway leaves the earlier ones restored and the
        /// later ones at their current values before all of them are written back.
        /// </summary>
        public void InitControl()
        {
            // Init the Player
            this.vsites2CorePlayer = new HDX4VideoSites.VideoSites2.VideoSites2Core(false);
            // This core belongs to this control and is used only to resolve stream URLs for
            // playback; searches go through the main window's own core.
            this.vsites2CorePlayer.Init();

            // Do we have our BaseKey...
            Assembly assembly = Assembly.GetExecutingAssembly();
            AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyTitleAttribute));

            // Same subkey that CloseControl writes, under the application key held by the main
            // window.
            string sBaseKey = mainWindow.g_sAppRegKey + "\\Search";
            try
            {
                // Our Key exists
                RegistryKey pKey = Registry.CurrentUser.OpenSubKey(sBaseKey);

                // OpenSubKey returns null when the key does not exist and GetValue returns null
                // for a missing value; either case throws on this line or a later one and sends
                // control to the catch. DWORD values come back as boxed ints, so the casts fit
                // what this class writes.
                this.ComboBoxSearchCount.SelectedIndex = (int)pKey.GetValue("Count");
                this.ComboBoxHDSearch.SelectedIndex = (int)pKey.GetValue("SearchHD");

                // Read portal infos
                this.CheckboxYouTube.IsChecked = IntToBool((int)pKey.GetValue("youtube"));

                this.CheckboxMyVideo.IsChecked = IntToBool((int)pKey.GetValue("myvideo"));

                this.CheckboxClipFish.IsChecked = IntToBool((int)pKey.GetValue("clipfish"));

                this.CheckboxGoogleVideo.IsChecked = IntToBool((int)pKey.GetValue("google"));

                this.CheckboxDailymotion.IsChecked = IntToBool((int)pKey.GetValue("dailymotion"));

                this.CheckboxIFILM.IsChecked = IntToBool((int)pKey.GetValue("ifilm"));

                this.CheckboxBlipTV.IsChecked = IntToBool((int)pKey.GetValue("bliptv"));

                this.CheckboxSevenLoad.IsChecked = IntToBool((int)pKey.GetValue("sevenload"));

                this.CheckboxYahoo.IsChecked = IntToBool((int)pKey.GetValue("yahoo"));

                this.CheckboxMetacafe.IsChecked = IntToBool((int)pKey.GetValue("metacafe"));

                this.CheckboxMySpace.IsChecked = IntToBool((int)pKey.GetValue("myspace"));

                this.CheckboxNico.IsChecked = IntToBool((int)pKey.GetValue("nico"));

                this.CheckboxMT.IsChecked = IntToBool((int)pKey.GetValue("mt"));
                // Only reached when every value was read; on the fallback path the key is closed
                // inside the catch instead.
                pKey.Close();
            }
            catch
            {
                // Create Registry Key and write default values
                RegistryKey pKey = Registry.CurrentUser.CreateSubKey(sBaseKey);

                // Writes Count, SearchHD and the same thirteen portal names the try block reads,
                // so the next start finds a complete key. The bool casts expect each checkbox to
                // hold true or false rather than the indeterminate null.
                pKey.SetValue("Count", this.ComboBoxSearchCount.SelectedIndex, RegistryValueKind.DWord);
                pKey.SetValue("SearchHD", this.ComboBoxHDSearch.SelectedIndex, RegistryValueKind.DWord);

                // Write portal infos
                pKey.SetValue("youtube", BoolToInt((bool)this.CheckboxYouTube.IsChecked), RegistryValueKind.DWord);
                pKey.SetValue("myvideo", BoolToInt((bool)this.CheckboxMyVideo.IsChecked), RegistryValueKind.DWord);
                pKey.SetValue("clipfish", BoolToInt((bool)this.CheckboxClipFish.IsChecked), RegistryValueKind.DWord);
                pKey.SetValue("google", BoolToInt((bool)this.CheckboxGoogleVideo.IsChecked), RegistryValueKind.DWord);
                pKey.SetValue("dailymotion", BoolToInt((bool)this.CheckboxDailymotion.IsChecked), RegistryValueKind.DWord);
                pKey.SetValue("ifilm", BoolToInt((bool)this.CheckboxIFILM.IsChecked), RegistryValueKind.DWord);
                pKey.SetValue("bliptv", BoolToInt((bool)this.CheckboxBlipTV.IsChecked), RegistryValueKind.DWord);
                pKey.SetValue("sevenload", BoolToInt((bool)this.CheckboxSevenLoad.IsChecked), RegistryValueKind.DWord);
                pKey.SetValue("yahoo", BoolToInt((bool)this.CheckboxYahoo.IsChecked), RegistryValueKind.DWord);
                pKey.SetValue("metacafe", BoolToInt((bool)this.CheckboxMetacafe.IsChecked), RegistryValueKind.DWord);
                pKey.SetValue("myspace", BoolToInt((bool)this.CheckboxMySpace.IsChecked), RegistryValueKind.DWord);
                pKey.SetValue("nico", BoolToInt((bool)this.CheckboxNico.IsChecked), RegistryValueKind.DWord);
                pKey.SetValue("mt", BoolToInt((bool)this.CheckboxMT.IsChecked), RegistryValueKind.DWord);
                pKey.Close();
            }
        }

        /// <summary>
        /// Saves the values InitControl restores. The value names must stay identical in both
        /// methods, because any name InitControl reads that is absent here makes every later start
        /// take its fallback path.
        /// </summary>
        public void CloseControl()
        {
            // Write Registry Key
            string sBaseKey = mainWindow.g_sAppRegKey + "\\Search";
            // CreateSubKey opens the key for writing if it exists and creates it otherwise, so
            // this also works when InitControl never got to create it.
            RegistryKey pKey = Registry.CurrentUser.CreateSubKey(sBaseKey);

            pKey.SetValue("Count", this.ComboBoxSearchCount.SelectedIndex, RegistryValueKind.DWord);
            pKey.SetValue("SearchHD", this.ComboBoxHDSearch.SelectedIndex, RegistryValueKind.DWord);

            // Write portal infos
            pKey.SetValue("youtube", BoolToInt((bool)this.CheckboxYouTube.IsChecked), RegistryValueKind.DWord);
            pKey.SetValue("myvideo", BoolToInt((bool)this.CheckboxMyVideo.IsChecked), RegistryValueKind.DWord);
            pKey.SetValue("clipfish", BoolToInt((bool)this.CheckboxClipFish.IsChecked), RegistryValueKind.DWord);
            pKey.SetValue("google", BoolToInt((bool)this.CheckboxGoogleVideo.IsChecked), RegistryValueKind.DWord);
            pKey.SetValue("dailymotion", BoolToInt((bool)this.CheckboxDailymotion.IsChecked), RegistryValueKind.DWord);
            pKey.SetValue("ifilm", BoolToInt((bool)this.CheckboxIFILM.IsChecked), RegistryValueKind.DWord);
            pKey.SetValue("bliptv", BoolToInt((bool)this.CheckboxBlipTV.IsChecked), RegistryValueKind.DWord);
            pKey.SetValue("sevenload", BoolToInt((bool)this.CheckboxSevenLoad.IsChecked), RegistryValueKind.DWord);
            pKey.SetValue("yahoo", BoolToInt((bool)this.CheckboxYahoo.IsChecked), RegistryValueKind.DWord);
            pKey.SetValue("metacafe", BoolToInt((bool)this.CheckboxMetacafe.IsChecked), RegistryValueKind.DWord);
            pKey.SetValue("myspace", BoolToInt((bool)this.CheckboxMySpace.IsChecked), RegistryValueKind.DWord);
            pKey.SetValue("nico", BoolToInt((bool)this.CheckboxNico.IsChecked), RegistryValueKind.DWord);
            pKey.SetValue("mt", BoolToInt((bool)this.CheckboxMT.IsChecked), RegistryValueKind.DWord);
            pKey.Close();
        }

        /// <summary>
        /// Returns how many thumbnail items the list holds, ignoring separators and message
        /// strings, and adjusts the context menu and the main window's count display. While the
        /// control is not visible it reports 0 even if items exist, which PlayerButtonCheck turns
        /// into disabled play controls.
        /// </summary>
        private int CountItems()
        {
            // Disable ContextMenu if list is empty
            if (this.SearchResultList.Items.Count > 0)
            {
                this.SearchResultList.ContextMenu.Visibility = Visibility.Visible;
            }
            else
            {
                // An empty list collapses the context menu and clears the main window's count,
                // which is how menuClearSearch_Click resets that display.
                this.SearchResultList.ContextMenu.Visibility = Visibility.Collapsed;

                mainWindow.gridCountSearch.Visibility = Visibility.Collapsed;
                mainWindow.txtSearchListCount.Text = null;
            }

            // Count Items
            int iCount = 0;
            // Each entry is tested by casting it to the thumbnail type; separators and plain
            // strings throw and are skipped. For example, a list holding a separator, three
            // thumbnails and a no-results string yields 3.
            for (int i = 0; i < this.SearchResultList.Items.Count; i++)
            {
                try
                {
                    ThumbContainer.UserControl1 thumbContainer = (ThumbContainer.UserControl1)this.SearchResultList.Items[i];
                    iCount++;
                }

                catch
                {
                    continue;
                }
            }
            // Reporting 0 while hidden keeps the main window's play controls disabled when another
            // view is showing; SearchResultList_IsVisibleChanged runs the check again when the
            // list appears.
            if (this.IsVisible == false) iCount = 0;
            return iCount;
        }

        /// <summary>
        /// Selects the first entry that is a thumbnail, skipping leading separators and messages,
        /// and leaves the selection unchanged when there is none. The return value is 0 in every
        /// case.
        /// </summary>
        private int SelectFirstItem()
        {
            for (int i = 0; i < this.SearchResultList.Items.Count; i++)
            {
                // exception flow
                try
                {
                    ThumbContainer.UserControl1 thumbContainer = (ThumbContainer.UserControl1)this.SearchResultList.Items[i];
                    this.SearchResultList.SelectedIndex = i;
                }

                catch
                {
                    continue;
                }
                // Only reached after a successful cast, so the loop stops at the first thumbnail;
                // entries that threw continue with the next index.
                break;
            }
            return 0;
        }

        private void txtSearchString_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty box disables the start button, so a click cannot start a search without
            // text; btnStartSearch_Click checks the length again for calls that come from the
            // keyboard.
            if (this.txtSearchString.Text.Length != 0)
                this.btnStartSearch.IsEnabled = true;
            else
                this.btnStartSearch.IsEnabled = false;
        }

        private void txtSearchString_KeyDown(object sender, KeyEventArgs e)
        {
            // if already processing then ignore the keypress
            if (this.btnStartSearch.Visibility != Visibility.Visible) return;

            // Return runs the same path as the button, including its empty-text and
            // already-searching checks.
            if (e.Key == Key.Return)
            {
                this.btnStartSearch_Click(null, null);
            }
        }

        /// <summary>
        /// Starts a search. It copies credentials, clears the list, captures the query, resets each
        /// checkbox Tag to 0 and refuses to start when no portal is both checked and visible. It
        /// then sets bSearching, switches the UI to its busy state and hands over to
        /// ParseVideoSites, which starts only the first portal; the remaining portals are started
        /// from the worker's completed handler. The key handler also calls it with null arguments.
        /// </summary>
        public void btnStartSearch_Click(object sender, RoutedEventArgs e)
        {
            // Check if searchstring is empty
            if (this.txtSearchString.Text.Length == 0) return;

            // Check if already searching
            if (bSearching == true) return;

            // Credentials from the settings control are copied into the parser instance keyed
            // NicoVideo before each search. Any failure, such as that key not being registered, is
            // ignored so the search still runs.
            try
            {
                if (mainWindow.ucSettings.txtBox_NicoEmailAddress.Text != null &&
                    mainWindow.ucSettings.pwd_NicoPassword.Password != null)
                {
                    mainWindow.vsites2Core.ParserInstanceManager["NicoVideo"].UserCredentials.Mail =
                        mainWindow.ucSettings.txtBox_NicoEmailAddress.Text;
                    mainWindow.vsites2Core.ParserInstanceManager["NicoVideo"].UserCredentials.Password =
                        mainWindow.ucSettings.pwd_NicoPassword.Password;
                }
            }
            catch { }

            // Clear old view contents
            this.SearchResultList.Items.Clear();

            // Reset Count Database
            this.vpSearchResults = 0;

            // Set new Search parameters
            this.vpSearchCount = Convert.ToInt32(this.ComboBoxSearchCount.Text, 10);
            // The count comes from the combo box text parsed as a base-10 integer, so the box must
            // hold a number such as 20. Both values are stored in fields because the worker thread
            // reads them.
            this.vpSearchString = this.txtSearchString.Text;

            // Check player button status
            PlayerButtonCheck();

            // Reset Tags
            this.CheckboxYouTube.Tag = 0;
            this.CheckboxMyVideo.Tag = 0;
            this.CheckboxClipFish.Tag = 0;
            this.CheckboxGoogleVideo.Tag = 0;
            this.CheckboxDailymotion.Tag = 0;
            this.CheckboxIFILM.Tag = 0;
            this.CheckboxBlipTV.Tag = 0;
            this.CheckboxSevenLoad.Tag = 0;
            this.CheckboxYahoo.Tag = 0;
            this.CheckboxMetacafe.Tag = 0;
            this.CheckboxMySpace.Tag = 0;
            this.CheckboxNico.Tag = 0;
            this.CheckboxMT.Tag = 0;

            // Check if at least one checkbox is checked
            bool bCheckboxChecked = false;
            // The Tags were all just set to 0, so the Tag test passes here and the chain only asks
            // whether some checkbox is both checked and visible. It uses the same conditions and
            // order as ParseVideoSites, so when it is true the first ParseVideoSites call finds a
            // portal to start unless a cancel is pending.
            if (this.CheckboxBlipTV.IsChecked == true && this.CheckboxBlipTV.Visibility == Visibility.Visible && (int)this.CheckboxBlipTV.Tag == 0)
                bCheckboxChecked = true;
            else if (this.CheckboxClipFish.IsChecked == true && this.CheckboxClipFish.Visibility == Visibility.Visible && (int)this.CheckboxClipFish.Tag == 0)
                bCheckboxChecked = true;
            else if (this.CheckboxDailymotion.IsChecked == true && this.CheckboxDailymotion.Visibility == Visibility.Visible && (int)this.CheckboxDailymotion.Tag == 0)
                bCheckboxChecked = true;
            else if (this.CheckboxGoogleVideo.IsChecked == true && this.CheckboxGoogleVideo.Visibility == Visibility.Visible && (int)this.CheckboxGoogleVideo.Tag == 0)
                bCheckboxChecked = true;
            else if (this.CheckboxIFILM.IsChecked == true && this.CheckboxIFILM.Visibility == Visibility.Visible && (int)this.CheckboxIFILM.Tag == 0)
                bCheckboxChecked = true;
            else if (this.CheckboxMetacafe.IsChecked == true && this.CheckboxMetacafe.Visibility == Visibility.Visible && (int)this.CheckboxMetacafe.Tag == 0)
                bCheckboxChecked = true;
            else if (this.CheckboxMySpace.IsChecked == true && this.CheckboxMySpace.Visibility == Visibility.Visible && (int)this.CheckboxMySpace.Tag == 0)
                bCheckboxChecked = true;
            else if (this.CheckboxMyVideo.IsChecked == true && this.CheckboxMyVideo.Visibility == Visibility.Visible && (int)this.CheckboxMyVideo.Tag == 0)
                bCheckboxChecked = true;
            else if (this.CheckboxSevenLoad.IsChecked == true && this.CheckboxSevenLoad.Visibility == Visibility.Visible && (int)this.CheckboxSevenLoad.Tag == 0)
                bCheckboxChecked = true;
            else if (this.CheckboxYahoo.IsChecked == true && this.CheckboxYahoo.Visibility == Visibility.Visible && (int)this.CheckboxYahoo.Tag == 0)
                bCheckboxChecked = true;
            else if (this.CheckboxYouTube.IsChecked == true && this.CheckboxYouTube.Visibility == Visibility.Visible && (int)this.CheckboxYouTube.Tag == 0)
                bCheckboxChecked = true;
            else if (this.CheckboxNico.IsChecked == true && this.CheckboxNico.Visibility == Visibility.Visible && (int)this.CheckboxNico.Tag == 0)
                bCheckboxChecked = true;
            else if (this.CheckboxMT.IsChecked == true && this.CheckboxMT.Visibility == Visibility.Visible && (int)this.CheckboxMT.Tag == 0)
                bCheckboxChecked = true;
            else
                bCheckboxChecked = false;

            // Warning: No Portal selected
            string sExePath = AppDomain.CurrentDomain.BaseDirectory;
            // The settings file is read from the application base directory on every start. The
            // lookups that follow expect the file and the attributes they read to exist; only the
            // start text further down has a fallback.
            string sXmlSettingsPath = sExePath + @"iCon.xml";

            XmlDocument doc = new XmlDocument();
            doc.Load(sXmlSettingsPath);
            XmlElement root = doc.DocumentElement;

            // With no eligible portal a modal message is shown and the method returns before
            // bSearching is set, so the UI never enters its busy state; the list has already been
            // cleared at this point.
            if (bCheckboxChecked != true)
            {
                XmlNode node = root.SelectSingleNode("/iCon/Messages/@TXT_NO_PORTALS_SEL");

                wndMessage Message = new wndMessage(node.Value);
                Message.ShowDialog();

                return;
            }

            // Start the searching process
            this.bSearching = true;

            // Hide WebPlayer
            this.btnCloseWebPlayer_Click(null, null);

            // A missing TXT_SEARCH_START attribute shows a dash instead of stopping the search.
            try
            {
                XmlNode nodeSearchText = root.SelectSingleNode("/iCon/Messages/@TXT_SEARCH_START");
                this.txtSearchResult.Text = nodeSearchText.Value;
            }
            catch
            {
                this.txtSearchResult.Text = "-";
            }
            // Hiding the start button also makes txtSearchString_KeyDown ignore Return until the
            // chain finishes or is canceled.
            this.GridSearching.Visibility = Visibility.Visible;
            this.btnStartSearch.Visibility = Visibility.Collapsed;
            this.btnSearchCancel.Visibility = Visibility.Visible;

            // The main window's counter starts at 0 and stays collapsed until the last portal
            // finishes.
            mainWindow.smallSearchAnimation.Visibility = Visibility.Visible;
            mainWindow.gridCountSearch.Visibility = Visibility.Collapsed;
            mainWindow.txtSearchListCount.Text = "0";
            
            // Perform the search
            try
            {
                // Exceptions from starting the first portal are swallowed here, so the caller sees
                // none.
                ParseVideoSites();
            }
            catch
            {}
        }

        /// <summary>
        /// Only sets a flag and does not interrupt the running query. ParseVideoSites reads the
        /// flag before choosing the next portal, so the current portal's results are still added
        /// and then the chain stops.
        /// </summary>
        private void btnSearchCancel_Click(object sender, RoutedEventArgs e)
        {
            this.bParserCanceled = true;
        }

        /// <summary>
        /// Starts the query for the next portal, or ends the search. Portals are tried in a fixed
        /// order; a portal is eligible when its checkbox is checked and visible and its Tag is 0,
        /// and the chosen one gets Tag 1 so later calls skip it. Each branch sets the portal name
        /// or type and ePortal before RunWorkerAsync, because DoWork and RunWorkerCompleted read
        /// those fields. Example: with only BlipTV and MT ticked, the first call starts BlipTV, the
        /// call from RunWorkerCompleted starts MT, and the third call finds nothing and shows the
        /// total.
        /// </summary>
        private void ParseVideoSites()
        {
            // Cleared so a count from the previous portal is not carried over when no worker runs.
            this.vpItemsPerPortal = 0;

            // Stop the searching process on user command
            if (this.bParserCanceled == true)
            {
                // Cancel path: restores the idle UI and clears both flags. Unlike the finish
                // branch, it leaves the result text as it was and the main window's counter
                // collapsed.
                this.btnStartSearch.Visibility = Visibility.Visible;
                this.btnSearchCancel.Visibility = Visibility.Collapsed;
                this.GridSearching.Visibility = Visibility.Collapsed;
                this.bSearching = false;
                // Cleared here so the next search is not canceled as soon as it starts.
                this.bParserCanceled = false;

                mainWindow.smallSearchAnimation.Visibility = Visibility.Collapsed;

                return;
            }

            this.vsites2HDSearch = false;
            // Index 1 of the HD combo box asks the core for HD results. Index 2 does not set this
            // flag; instead, RunWorkerCompleted drops items whose IsHQ is true when it fills the
            // list.
            if (this.ComboBoxHDSearch.SelectedIndex == 1)
                this.vsites2HDSearch = true;
            
            // Portal: BlipTV
            if (this.CheckboxBlipTV.IsChecked == true && this.CheckboxBlipTV.Visibility == Visibility.Visible && (int)this.CheckboxBlipTV.Tag == 0)
            {
                // Portal name
                this.vsites2PortalName = "BlipTV";

                // Portal type -> All Video Portals
                this.vsites2Portal = null;

                // ePortal tells RunWorkerCompleted which separator and availability flag belong to
                // this run.
                ePortal = ePORTAL_TYPE.BLIPTV;
                // RunWorkerAsync returns at once and DoWork runs on a pool thread. The Tag set on
                // the next line is in place before RunWorkerCompleted runs, because that handler
                // is queued to this UI thread.
                this.WorkerSiteParser.RunWorkerAsync();
                this.CheckboxBlipTV.Tag = 1;
            }

            // Portal: ClipFish
            else if (this.CheckboxClipFish.IsChecked == true && this.CheckboxClipFish.Visibility == Visibility.Visible && (int)this.CheckboxClipFish.Tag == 0)
            {
                // Portal name
                vsites2PortalName = "Clipfish";

                // Portal type -> All Video Portals
                this.vsites2Portal = null;

                ePortal = ePORTAL_TYPE.CLIPFISH;
                this.WorkerSiteParser.RunWorkerAsync();
                this.CheckboxClipFish.Tag = 1;
            }

            // Portal: Dailymotion
            else if (this.CheckboxDailymotion.IsChecked == true && this.CheckboxDailymotion.Visibility == Visibility.Visible && (int)this.CheckboxDailymotion.Tag == 0)
            {
                // Portal name
                this.vsites2PortalName = "Dailymotion";

                // Portal type -> All Video Portals
                this.vsites2Portal = null;

                ePortal = ePORTAL_TYPE.DAILYMOTION;
                this.WorkerSiteParser.RunWorkerAsync();
                this.CheckboxDailymotion.Tag = 1;
            }

            // Portal: GoogleVideo
            else if (this.CheckboxGoogleVideo.IsChecked == true && this.CheckboxGoogleVideo.Visibility == Visibility.Visible && (int)this.CheckboxGoogleVideo.Tag == 0)
            {
                // Portal name
                this.vsites2PortalName = "GoogleVideo";

                // Portal type -> All Video Portals
                this.vsites2Portal = null;

                ePortal = ePORTAL_TYPE.GOOGLEVIDEO;
                this.WorkerSiteParser.RunWorkerAsync();
                this.CheckboxGoogleVideo.Tag = 1;
            }

            // Portal: IFILM
            else if (this.CheckboxIFILM.IsChecked == true && this.CheckboxIFILM.Visibility == Visibility.Visible && (int)this.CheckboxIFILM.Tag == 0)
            {
                // Portal name
                this.vsites2PortalName = "Spike";

                // Portal type -> All Video Portals
                this.vsites2Portal = null;

                ePortal = ePORTAL_TYPE.IFILM;
                this.WorkerSiteParser.RunWorkerAsync();
                this.CheckboxIFILM.Tag = 1;
            }

            // Portal: MetaCafe
            else if (this.CheckboxMetacafe.IsChecked == true && this.CheckboxMetacafe.Visibility == Visibility.Visible && (int)this.CheckboxMetacafe.Tag == 0)
            {
                // A null portal type with a non-null name sends DoWork to the per-portal search;
                // every branch here except the last follows this pattern.
                vsites2PortalName = "Metacafe";
                this.vsites2Portal = null;

                ePortal = ePORTAL_TYPE.METACAFE;
                this.WorkerSiteParser.RunWorkerAsync();
                this.CheckboxMetacafe.Tag = 1;
            }

            // Portal: MySpace-Video
            else if (this.CheckboxMySpace.IsChecked == true && this.CheckboxMySpace.Visibility == Visibility.Visible && (int)this.CheckboxMySpace.Tag == 0)
            {
                // Portal name
                this.vsites2PortalName = "Vimeo";

                // Portal type -> All Video Portals
                this.vsites2Portal = null;

                ePortal = ePORTAL_TYPE.MYSPACE;
                this.WorkerSiteParser.RunWorkerAsync();
                this.CheckboxMySpace.Tag = 1;
            }

            // Portal: Myvideo
            else if (this.CheckboxMyVideo.IsChecked == true && this.CheckboxMyVideo.Visibility == Visibility.Visible && (int)this.CheckboxMyVideo.Tag == 0)
            {
                // Portal name
                this.vsites2PortalName = "MyVideo";

                // Portal type -> All Video Portals
                this.vsites2Portal = null;

                ePortal = ePORTAL_TYPE.MYVIDEO;
                this.WorkerSiteParser.RunWorkerAsync();
                this.CheckboxMyVideo.Tag = 1;
            }

            // Portal: SevenLoad
            else if (this.CheckboxSevenLoad.IsChecked == true && this.CheckboxSevenLoad.Visibility == Visibility.Visible && (int)this.CheckboxSevenLoad.Tag == 0)
            {
                // Portal name
                this.vsites2PortalName = "Sevenload";

                // Portal type -> All Video Portals
                this.vsites2Portal = null;

                ePortal = ePORTAL_TYPE.SEVENLOAD;
                this.WorkerSiteParser.RunWorkerAsync();
                this.CheckboxSevenLoad.Tag = 1;
            }

            // Portal: Yahoo
            else if (this.CheckboxYahoo.IsChecked == true && this.CheckboxYahoo.Visibility == Visibility.Visible && (int)this.CheckboxYahoo.Tag == 0)
            {
                // Portal name
                this.vsites2PortalName = "YahooVideo";

                // Portal type -> All Video Portals
                this.vsites2Portal = null;

                ePortal = ePORTAL_TYPE.YAHOO;
                this.WorkerSiteParser.RunWorkerAsync();
                this.CheckboxYahoo.Tag = 1;
            }
            
            // Portal: Youtube
            else if (this.CheckboxYouTube.IsChecked == true && this.CheckboxYouTube.Visibility == Visibility.Visible && (int)this.CheckboxYouTube.Tag == 0)
            {
                // Portal name
                this.vsites2PortalName = "YouTube";

                // Portal type -> All Video Portals
                this.vsites2Portal = null;

                ePortal = ePORTAL_TYPE.YOUTUBE;
                this.WorkerSiteParser.RunWorkerAsync();
                this.CheckboxYouTube.Tag = 1;
            }

            // Portal: Nicovideo
            else if (this.CheckboxNico.IsChecked == true && this.CheckboxNico.Visibility == Visibility.Visible && (int)this.CheckboxNico.Tag == 0)
            {
                // Portal name
                this.vsites2PortalName = "NicoVideo";

                // Portal type -> All Video Portals
                this.vsites2Portal = null;

                ePortal = ePORTAL_TYPE.NICO;
                this.WorkerSiteParser.RunWorkerAsync();
                this.CheckboxNico.Tag = 1;
            }

            // Portal: Mediathek
            else if (this.CheckboxMT.IsChecked == true && this.CheckboxMT.Visibility == Visibility.Visible && (int)this.CheckboxMT.Tag == 0)
            {
                // Portal name
                this.vsites2PortalName = null;

                // Portal type
                this.vsites2Portal = new HDX4VideoSites.VideoSites2.PortalType2("Mediathek");

                // The last portal uses the opposite setup, no name and a PortalType2, which makes
                // DoWork run the search by type.
                ePortal = ePORTAL_TYPE.MT;
                this.WorkerSiteParser.RunWorkerAsync();
                this.CheckboxMT.Tag = 1;
            }

            // Search finished
            else
            {
                // No eligible portal is left: restores the idle UI, shows the accumulated total in
                // both the result text and the main window's counter, and clears bSearching so a
                // new search can start.
                this.btnStartSearch.Visibility = Visibility.Visible;
                this.btnSearchCancel.Visibility = Visibility.Collapsed;
                this.GridSearching.Visibility = Visibility.Collapsed;
                this.txtSearchResult.Text = vpSearchResults.ToString();
                bSearching = false;

                mainWindow.smallSearchAnimation.Visibility = Visibility.Collapsed;
                mainWindow.gridCountSearch.Visibility = Visibility.Visible;
                mainWindow.txtSearchListCount.Text = vpSearchResults.ToString();
         
                return;
            }
        }

        /// <summary>
        /// Runs on a pool thread and only sets fields. With no portal name it calls the search by
        /// type with a one-element portal type array; otherwise it calls the per-portal search. It
        /// must not touch any control, because RunWorkerCompleted reads the results on the UI
        /// thread.
        /// </summary>
        void WorkerSiteParser_DoWork(object sender, DoWorkEventArgs e)             // NOTE: Run on 2nd thread
        {
            // Default - No Parsing selected
            try
            {
                if (this.vsites2PortalName == null)
                {
                    // The type search gets a tenth of the requested count through integer
                    // division, for example 20 becomes 2 and 5 becomes 0.
                    this.vsites2Result = mainWindow.vsites2Core.SearchVideosByType(this.vpSearchString,
                                                                                    this.vpSearchCount / 10,
                                                                                    this.vsites2HDSearch,
                                                                                    new HDX4VideoSites.VideoSites2.PortalType2[] {
                                                                                        this.vsites2Portal });
                }

                else
                {
                    // Portal-Specific Search
                    this.vsites2PortalResult = mainWindow.vsites2Core.SearchVideosByPortal(this.vsites2PortalName, this.vpSearchString,
                                                                                   this.vpSearchCount, this.vsites2HDSearch);
                }
            }
            catch (Exception ee)
            {
                // On any failure both result fields are cleared, so RunWorkerCompleted treats the
                // portal as having no videos instead of showing results left over from an earlier
                // portal.
                this.vsites2Result = null;
                this.vsites2PortalResult = null;
            }
        }

        /// <summary>
        /// Runs on the UI thread after each worker run. It adds the portal's logo separator and,
        /// when the main window's PortalChecker flag for that portal is false, a not-searchable
        /// note. It then adds one thumbnail per returned video, or a no-results line. Finally it
        /// updates the total and the selection and calls ParseVideoSites, which starts the next
        /// worker or ends the search. An exception that escapes this handler stops that chain.
        /// </summary>
        void WorkerSiteParser_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Search-spinner hide
            this.GridSearching.Visibility = Visibility.Collapsed;

            // Open XML File
            string sExePath = AppDomain.CurrentDomain.BaseDirectory;
            string sXmlSettingsPath = sExePath + @"iCon.xml";

            // iCon.xml is loaded again for each portal; the attributes read below supply the
            // no-results, not-searchable, duration and views labels.
            XmlDocument doc = new XmlDocument();
            doc.Load(sXmlSettingsPath);
            XmlElement root = doc.DocumentElement;

            // Get Content Strings
            XmlNode node1 = root.SelectSingleNode("/iCon/Search/@TXT_NORESULTS");
            // The leading spaces and the line break are part of the text that goes into the list
            // as a plain string item.
            string sNoResults = "   " + node1.Value + "\r\n";

            XmlNode node3 = root.SelectSingleNode("/iCon/Messages/@MSG_NOT_SEARCHABLE");
            string sNotSearchable = "   " + node3.Value + "\r\n";

            // Set when the portal's availability flag is false; it suppresses the no-results line
            // and keeps this portal's count out of vpSearchResults.
            bool bPortalChecked = false;

            // Start BlipTV Image Search
            if (this.ePortal == ePORTAL_TYPE.BLIPTV)
            {
                // Each portal branch adds a separator with its logo and a name; only the branch
                // matching ePortal runs.
                GroupSeperator.GSUserControl seperator1 = new GroupSeperator.GSUserControl();
                seperator1.GroupSeperatorImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Logos/smallLogoBlipTv.png"));
                seperator1.PortalName = "bliptv";
                this.SearchResultList.Items.Add(seperator1);
                // The width is copied from the list so that the separator spans it.
                seperator1.Width = this.SearchResultList.Width;

                // If blip search is not checked, hide the no-portal-found message
                if (mainWindow.PortalChecker.search_BlipTV == false)
                {
                    // For a portal flagged as not searchable the note replaces the no-results
                    // line, but any videos the query did return are still listed below it.
                    this.vpItemsPerPortal = 0;
                    bPortalChecked = true;
                    this.SearchResultList.Items.Add(sNotSearchable);
                }
            }

            // Start ClipFish Image Search
            if (this.ePortal == ePORTAL_TYPE.CLIPFISH)
            {
                GroupSeperator.GSUserControl seperator2 = new GroupSeperator.GSUserControl();
                seperator2.GroupSeperatorImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Logos/smallLogoClipfish.png"));
                seperator2.PortalName = "clipfish";
                this.SearchResultList.Items.Add(seperator2);
                seperator2.Width = this.SearchResultList.Width;

                // If cliptfish is not checked, hide the no-portal-found message
                if (mainWindow.PortalChecker.search_Clipfish == false)
                {
                    this.vpItemsPerPortal = 0;
                    bPortalChecked = true;
                    this.SearchResultList.Items.Add(sNotSearchable);
                }
            }

            // Start Dailymotion Image Search
            if (this.ePortal == ePORTAL_TYPE.DAILYMOTION)
            {
                GroupSeperator.GSUserControl seperator3 = new GroupSeperator.GSUserControl();
                seperator3.GroupSeperatorImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Logos/smallLogoDailymotion.png"));
                seperator3.PortalName = "dailymotion";
                this.SearchResultList.Items.Add(seperator3);
                seperator3.Width = this.SearchResultList.Width;

                // If Dailymotion is not checked, hide the no-portal-found message
                if (mainWindow.PortalChecker.search_Dailymotion == false)
                {
                    this.vpItemsPerPortal = 0;
                    bPortalChecked = true;
                    this.SearchResultList.Items.Add(sNotSearchable);
                }
            }

            // Start GoogleVideo Image Search
            if (this.ePortal == ePORTAL_TYPE.GOOGLEVIDEO)
            {
                GroupSeperator.GSUserControl seperator4 = new GroupSeperator.GSUserControl();
                seperator4.GroupSeperatorImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Logos/smallLogoGoogle.png"));
                seperator4.PortalName = "googlevideo";
                this.SearchResultList.Items.Add(seperator4);
                seperator4.Width = this.SearchResultList.Width;

                // If Google is not checked, hide the no-portal-found message
                if (mainWindow.PortalChecker.search_GoogleVideo == false)
                {
                    this.vpItemsPerPortal = 0;
                    bPortalChecked = true;
                    this.SearchResultList.Items.Add(sNotSearchable);
                }
            }

            // Start IFILM Image Search
            if (this.ePortal == ePORTAL_TYPE.IFILM)
            {
                GroupSeperator.GSUserControl seperator5 = new GroupSeperator.GSUserControl();
                seperator5.GroupSeperatorImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Logos/smallLogoiFilm.png"));
                seperator5.PortalName = "ifilm";
                this.SearchResultList.Items.Add(seperator5);
                seperator5.Width = this.SearchResultList.Width;

                // If IFILM is not checked, hide the no-portal-found message
                if (mainWindow.PortalChecker.search_iFilm == false)
                {
                    this.vpItemsPerPortal = 0;
                    bPortalChecked = true;
                    this.SearchResultList.Items.Add(sNotSearchable);
                }
            }

            // Start MetaCafe Image Search
            if (this.ePortal == ePORTAL_TYPE.METACAFE)
            {
                GroupSeperator.GSUserControl seperator6 = new GroupSeperator.GSUserControl();
                seperator6.GroupSeperatorImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Logos/smallLogoMetacafe.png"));
                seperator6.PortalName = "Metacafe";
                this.SearchResultList.Items.Add(seperator6);
                seperator6.Width = this.SearchResultList.Width;

                // If Metacafe is not checked, hide the no-portal-found message
                if (mainWindow.PortalChecker.search_Metacafe == false)
                {
                    this.vpItemsPerPortal = 0;
                    bPortalChecked = true;
                    this.SearchResultList.Items.Add(sNotSearchable);
                }
            }

            // Start MySpace Image Search
            if (this.ePortal == ePORTAL_TYPE.MYSPACE)
            {
                GroupSeperator.GSUserControl seperator7 = new GroupSeperator.GSUserControl();
                seperator7.GroupSeperatorImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Logos/smallLogoMySpace.png"));
                seperator7.PortalName = "MySpace";
                this.SearchResultList.Items.Add(seperator7);
                seperator7.Width = this.SearchResultList.Width;

                // If Myspace is not checked, hide the no-portal-found message
                if (mainWindow.PortalChecker.search_Vimeo == false)
                {
                    this.vpItemsPerPortal = 0;
                    bPortalChecked = true;
                    this.SearchResultList.Items.Add(sNotSearchable);
                }
            }

            // Start Myvideo Image Search
            if (this.ePortal == ePORTAL_TYPE.MYVIDEO)
            {
                GroupSeperator.GSUserControl seperator8 = new GroupSeperator.GSUserControl();
                seperator8.GroupSeperatorImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Logos/smallLogoMyVideo.png"));
                seperator8.PortalName = "myvideo";
                this.SearchResultList.Items.Add(seperator8);
                seperator8.Width = this.SearchResultList.Width;

                // If MyVideo is not checked, hide the no-portal-found message
                if (mainWindow.PortalChecker.search_MyVideo == false)
                {
                    this.vpItemsPerPortal = 0;
                    bPortalChecked = true;
                    this.SearchResultList.Items.Add(sNotSearchable);
                }
            }

            // Start Sevenload Image Search
            if (this.ePortal == ePORTAL_TYPE.SEVENLOAD)
            {
                GroupSeperator.GSUserControl seperator9 = new GroupSeperator.GSUserControl();
                seperator9.GroupSeperatorImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Logos/smallLogoSevenLoad.png"));
                seperator9.PortalName = "sevenload";
                this.SearchResultList.Items.Add(seperator9);
                seperator9.Width = this.SearchResultList.Width;

                // If Sevenload is not checked, hide the no-portal-found message
                if (mainWindow.PortalChecker.search_Sevenload == false)
                {
                    this.vpItemsPerPortal = 0;
                    bPortalChecked = true;
                    this.SearchResultList.Items.Add(sNotSearchable);
                }
            }

            // Start Yahoo Image Search
            if (this.ePortal == ePORTAL_TYPE.YAHOO)
            {
                GroupSeperator.GSUserControl seperator10 = new GroupSeperator.GSUserControl();
                seperator10.GroupSeperatorImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Logos/smallLogoYahoo.png"));
                seperator10.PortalName = "Yahoo";
                this.SearchResultList.Items.Add(seperator10);
                seperator10.Width = this.SearchResultList.Width;

                // If Yahoo is not checked, hide the no-portal-found message
                if (mainWindow.PortalChecker.search_Yahoo == false)
                {
                    this.vpItemsPerPortal = 0;
                    bPortalChecked = true;
                    this.SearchResultList.Items.Add(sNotSearchable);
                }
            }

            // Start Youtube Image Search
            if (this.ePortal == ePORTAL_TYPE.YOUTUBE)
            {
                GroupSeperator.GSUserControl seperator10 = new GroupSeperator.GSUserControl();
                seperator10.GroupSeperatorImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Logos/smallLogoYouTube.png"));
                seperator10.PortalName = "youtube";
                this.SearchResultList.Items.Add(seperator10);
                seperator10.Width = this.SearchResultList.Width;

                // If YouTube is not checked, hide the no-portal-found message
                if (mainWindow.PortalChecker.search_YouTube == false)
                {
                    this.vpItemsPerPortal = 0;
                    bPortalChecked = true;
                    this.SearchResultList.Items.Add(sNotSearchable);
                }
            }

            // Start Nicovideo Image Search
            if (this.ePortal == ePORTAL_TYPE.NICO)
            {
                GroupSeperator.GSUserControl seperator11 = new GroupSeperator.GSUserControl();
                seperator11.GroupSeperatorImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Logos/smallLogoNico.png"));
                seperator11.PortalName = "nicovideo";
                this.SearchResultList.Items.Add(seperator11);
                seperator11.Width = this.SearchResultList.Width;

                // If Nico-Video is not checked, hide the no-portal-found message
                if (mainWindow.PortalChecker.search_NicoVideo == false)
                {
                    this.vpItemsPerPortal = 0;
                    bPortalChecked = true;
                    this.SearchResultList.Items.Add(sNotSearchable);
                }
            }

            // Start Mediathek Image Search
            if (this.ePortal == ePORTAL_TYPE.MT)
            {
                GroupSeperator.GSUserControl sep = new GroupSeperator.GSUserControl();
                sep.GroupSeperatorImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Logos/smallLogoMT.png"));
                sep.PortalName = "mediathek";
                this.SearchResultList.Items.Add(sep);
                sep.Width = this.SearchResultList.Width;

                // If Mediathek is not checked, hide the no-portal-found message
                if (mainWindow.PortalChecker.search_MT == false)
                {
                    this.vpItemsPerPortal = 0;
                    bPortalChecked = true;
                    this.SearchResultList.Items.Add(sNotSearchable);
                }
            }

            // Not a portal-specific parsersearch
            if (this.vsites2PortalName == null)
            {
                // Add Videos
                int i = 0;
                // Results of the type search are grouped under keys, and each group's videos are
                // listed in order.
                if (vsites2Result != null)
                {
                    foreach (KeyValuePair<string, HDX4VideoSites.VideoSites2.VideoSearchResult2> pair in vsites2Result.Results)
                    {
                        for (int k = 0; k < pair.Value.Videos.Count; k++)
                        {
                            ThumbContainer.UserControl1 thumbContainer = new ThumbContainer.UserControl1();
                            thumbContainer.imgHD.Visibility = Visibility.Collapsed;

                            // Each field is filled in its own try block, so a missing title, label
                            // or thumbnail leaves that part empty instead of dropping the item.
                            try
                            {
                                thumbContainer.MovieLabel.Text = pair.Value.Videos[k].Title;
                            }
                            catch { }
                            try
                            {
                                XmlNode node4 = root.SelectSingleNode("/iCon/Search/@ITEM_DURATION");
                                thumbContainer.MovieDuration.Text = node4.Value + " " + pair.Value.Videos[k].Duration;

                                XmlNode node5 = root.SelectSingleNode("/iCon/Search/@ITEM_VIEWS");
                                thumbContainer.MovieViews.Text = node5.Value + " " + pair.Value.Videos[k].Views;

                                if (pair.Value.Videos[k].IsHQ == true)
                                {
                                    thumbContainer.imgHD.Visibility = Visibility.Visible;
                                }
                            }
                            catch { }
                            try
                            {
                                // The bitmap loads the thumbnail from its URL, and
                                // IgnoreColorProfile skips embedded color profiles. A null or
                                // malformed URL makes the Uri constructor throw and leaves the
                                // thumbnail empty.
                                Uri uriThumb = new Uri(pair.Value.Videos[k].ThumbnailUrl);
                                BitmapImage bitmapImageThumb = new BitmapImage();

                                bitmapImageThumb.BeginInit();
                                bitmapImageThumb.CacheOption = BitmapCacheOption.Default;
                                bitmapImageThumb.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                                bitmapImageThumb.UriSource = uriThumb;
                                bitmapImageThumb.EndInit();

                                thumbContainer.MovieThumb.Source = bitmapImageThumb;
                            }
                            catch (Exception)
                            { }

                            // FileLink is the video page that the play, download, copy and browser
                            // actions later read from the selected item.
                            thumbContainer.FileLink = pair.Value.Videos[k].VideoPageURL;
                            thumbContainer.EmbeddedLink = pair.Value.Videos[k].EmbeddedCode;

                            // With the HD combo box at index 2, items marked IsHQ are left out of
                            // the list; every other setting adds all items.
                            if (this.ComboBoxHDSearch.SelectedIndex != 2 || pair.Value.Videos[k].IsHQ != true)
                                this.SearchResultList.Items.Add(thumbContainer);

                            // i counts every video returned, including any filtered out above, so
                            // the no-results line appears only when the query returned nothing.
                            i++;
                        }
                    }
                }
                this.vpItemsPerPortal = i;

                // Example: a searchable portal whose query returns no videos gets the no-results
                // line after its separator, while on a portal flagged as not searchable the note
                // added earlier stands alone.
                if (this.vpItemsPerPortal <= 0 && !bPortalChecked) this.SearchResultList.Items.Add(sNoResults);
            }

            // Portal-Specific Search
            else
            {
                // A null per-portal result, which DoWork sets on failure, counts as zero videos.
                int iVideoCount = (vsites2PortalResult != null) ? vsites2PortalResult.Videos.Count : 0;

                // Add Videos
                for (int k = 0; k < iVideoCount; k++)
                {
                    ThumbContainer.UserControl1 thumbContainer = new ThumbContainer.UserControl1();
                    thumbContainer.imgHD.Visibility = Visibility.Collapsed;

                    try
                    {
                        // Unlike the other fields, a failure while reading the title is rethrown,
                        // which leaves this handler and stops the chain of portals.
                        thumbContainer.MovieLabel.Text = vsites2PortalResult.Videos[k].Title;
                    }
                    catch (Exception) { throw; }
                    try
                    {
                        XmlNode node6 = root.SelectSingleNode("/iCon/Search/@ITEM_DURATION");
                        thumbContainer.MovieDuration.Text = node6.Value + " " + vsites2PortalResult.Videos[k].Duration;

                        XmlNode node7 = root.SelectSingleNode("/iCon/Search/@ITEM_VIEWS");
                        thumbContainer.MovieViews.Text = node7.Value + " " + vsites2PortalResult.Videos[k].Views;

                        if (vsites2PortalResult.Videos[k].IsHQ == true)
                        {
                            thumbContainer.imgHD.Visibility = Visibility.Visible;
                        }
                    }
                    catch { }
                    try
                    {
                        Uri uriThumb = new Uri(vsites2PortalResult.Videos[k].ThumbnailUrl);
                        BitmapImage bitmapImageThumb = new BitmapImage();

                        bitmapImageThumb.BeginInit();
                        bitmapImageThumb.CacheOption = BitmapCacheOption.Default;
                        bitmapImageThumb.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                        bitmapImageThumb.UriSource = uriThumb;
                        bitmapImageThumb.EndInit();

                        thumbContainer.MovieThumb.Source = bitmapImageThumb;
                    }
                    catch (Exception)
                    { }

                    thumbContainer.FileLink = vsites2PortalResult.Videos[k].VideoPageURL;
                    thumbContainer.EmbeddedLink = vsites2PortalResult.Videos[k].EmbeddedCode;

                    // If no HQ-Videos selected
                    if (this.ComboBoxHDSearch.SelectedIndex != 2 || vsites2PortalResult.Videos[k].IsHQ != true)
                        this.SearchResultList.Items.Add(thumbContainer);
                }

                // As in the type branch, the count includes videos left out by the IsHQ filter.
                this.vpItemsPerPortal = iVideoCount;
                if (this.vpItemsPerPortal <= 0 && !bPortalChecked) this.SearchResultList.Items.Add(sNoResults);
            }

            // Check string length and abbreviate if neccessary
            string tmp = this.vpSearchString;
            // The remaining steps add this portal's count to the total unless it was flagged as
            // not searchable, select the first thumbnail if nothing is selected yet, refresh the
            // player buttons, and call ParseVideoSites. That call comes after the total is updated
            // because its finish branch displays vpSearchResults.
            if (tmp.Length > 30) tmp = tmp.Remove(30) + " ...";

            // Increase Summary Count
            if (bPortalChecked != true) this.vpSearchResults += this.vpItemsPerPortal;

            // Highlight first list entry
            if (this.SearchResultList.SelectedIndex == -1)
                SelectFirstItem();

            // Update Player Buttons
            this.PlayerButtonCheck();

            // Loop to next portal
            this.ParseVideoSites();
        }

        /// <summary>
        /// Records whether this release happened inside a list item. ContainerFromElement walks up
        /// from the element that was hit to its item container and returns null for the scroll bar
        /// or empty space.
        /// </summary>
        private void listItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.bItemClick = ItemsControl.ContainerFromElement(SearchResultList, e.OriginalSource as DependencyObject) != null;
        }

        private void listScroll_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.bItemClick = false;
        }

        /// <summary>
        /// Plays the selected entry when the last release was on an item. The flag is cleared
        /// first, so each later double click needs a new release on an item before it plays.
        /// </summary>
        private void SearchResultList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.bItemClick == true)
            {
                this.bItemClick = false;

                if (SearchResultList.Items.Count > 0)
                {
                    // A selection outside the list, such as -1 after a clear, ends here;
                    // PlayerPlay itself returns false when the selected entry is a separator or a
                    // message.
                    if (SearchResultList.SelectedIndex < 0 || SearchResultList.SelectedIndex >= SearchResultList.Items.Count) return;

                    // Count Items
                    int iCount = SearchResultList.Items.Count;
                    if (iCount == 0) return;

                    // Add selected item to player
                    this.linkPlayer_Click(null, null);

                }
            }
        }

        /// <summary>
        /// CountItems reports 0 while the control is hidden, so the buttons are evaluated again
        /// each time the list becomes visible.
        /// </summary>
        private void SearchResultList_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (SearchResultList.IsVisible == true)
                PlayerButtonCheck();
        }

        /// <summary>
        /// Ticks every portal. The constructor also calls it, which sets the values InitControl
        /// writes when no settings exist.
        /// </summary>
        private void portalMenuCheckAll_Click(object sender, RoutedEventArgs e)
        {
            this.CheckboxYouTube.IsChecked = true;
            this.CheckboxMyVideo.IsChecked = true;
            this.CheckboxClipFish.IsChecked = true;
            this.CheckboxGoogleVideo.IsChecked = true;
            this.CheckboxDailymotion.IsChecked = true;
            this.CheckboxIFILM.IsChecked = true;
            this.CheckboxBlipTV.IsChecked = true;
            this.CheckboxSevenLoad.IsChecked = true;
            this.CheckboxYahoo.IsChecked = true;
            this.CheckboxMetacafe.IsChecked = true;
            this.CheckboxMySpace.IsChecked = true;
            this.CheckboxNico.IsChecked = true;
            this.CheckboxMT.IsChecked = true;
        }

        /// <summary>
        /// Unticks every portal; a search started afterwards shows the no-portals message.
        /// </summary>
        private void portalMenuUncheckAll_Click(object sender, RoutedEventArgs e)
        {
            this.CheckboxYouTube.IsChecked = false;
            this.CheckboxMyVideo.IsChecked = false;
            this.CheckboxClipFish.IsChecked = false;
            this.CheckboxGoogleVideo.IsChecked = false;
            this.CheckboxDailymotion.IsChecked = false;
            this.CheckboxIFILM.IsChecked = false;
            this.CheckboxBlipTV.IsChecked = false;
            this.CheckboxSevenLoad.IsChecked = false;
            this.CheckboxYahoo.IsChecked = false;
            this.CheckboxMetacafe.IsChecked = false;
            this.CheckboxMySpace.IsChecked = false;
            this.CheckboxNico.IsChecked = false;
            this.CheckboxMT.IsChecked = false;
        }

        /// <summary>
        /// Sets the main window's player and menu buttons from the thumbnail count. Back and next
        /// are disabled in both cases, and play stays enabled only when CountItems returns more
        /// than 0, which also requires this control to be visible.
        /// </summary>
        private void PlayerButtonCheck()
        {
            // Count Items
            int iCount = CountItems();

            // Disable "Link back"
            mainWindow.btnPlayer_Back.IsEnabled = false;
            mainWindow.btnPlayer_Next.IsEnabled = false;
            mainWindow.btnPlayer_Play.IsEnabled = true;
            mainWindow.mainMenu_Back.IsEnabled = false;
            mainWindow.mainMenu_Next.IsEnabled = false;
            mainWindow.mainMenu_Play.IsEnabled = true;

            // Disable "Link forward"
            if (iCount == 0)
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
        /// Shared by this click handler and the double-click path; PlayerPlay's return value is
        /// dropped here.
        /// </summary>
        private void linkPlayer_Click(object sender, RoutedEventArgs e)
        {
            // Play item at player
            PlayerPlay();
        }

        /// <summary>
        /// Queues the selected item's page URL in the download list. The cast throws for separators
        /// and message strings and the catch returns, so only thumbnails are queued.
        /// </summary>
        private void linkAdd_Click(object sender, RoutedEventArgs e)
        {
            if (SearchResultList.Items.Count <= 0) return;
            if (SearchResultList.SelectedIndex < 0 || SearchResultList.SelectedIndex >= SearchResultList.Items.Count) return;

            // Count Items
            int iCount = SearchResultList.Items.Count;
            if (iCount == 0) return;

            string strDownloadURL = null;
            string strEmbeddedURL = null;
            string strTitle = null;

            try
            {
                strDownloadURL = ((ThumbContainer.UserControl1)this.SearchResultList.Items[SearchResultList.SelectedIndex]).FileLink;
                strEmbeddedURL = ((ThumbContainer.UserControl1)this.SearchResultList.Items[SearchResultList.SelectedIndex]).EmbeddedLink;
                strTitle = ((ThumbContainer.UserControl1)this.SearchResultList.Items[SearchResultList.SelectedIndex]).MovieLabel.Text;
            }
            catch
            {
                return;
            }

            // Add to downloadlist
            mainWindow.ucDownload.AddItemToDownloadList(strDownloadURL);
        }

        /// <summary>
        /// Puts the selected item's page URL on the clipboard; passing true keeps the data there
        /// after the application exits. Clipboard failures are ignored.
        /// </summary>
        private void linkCopy_Click(object sender, RoutedEventArgs e)
        {
            if (SearchResultList.Items.Count <= 0) return;
            if (SearchResultList.SelectedIndex < 0 || SearchResultList.SelectedIndex >= SearchResultList.Items.Count) return;

            // Count Items
            int iCount = SearchResultList.Items.Count;
            if (iCount == 0) return;

            string strDownloadURL = null;
            string strEmbeddedURL = null;
            string strTitle = null;

            try
            {
                strDownloadURL = ((ThumbContainer.UserControl1)SearchResultList.Items[SearchResultList.SelectedIndex]).FileLink;
                strEmbeddedURL = ((ThumbContainer.UserControl1)SearchResultList.Items[SearchResultList.SelectedIndex]).EmbeddedLink;
                strTitle = ((ThumbContainer.UserControl1)SearchResultList.Items[SearchResultList.SelectedIndex]).MovieLabel.Text;
            }
            catch
            {
                return;
            }

            // Copy to clipboard
            try { Clipboard.SetDataObject(strDownloadURL, true); }
            catch { }
        }

        /// <summary>
        /// Switches the main window to its portal view and opens the selected item's page URL
        /// there; entries that are not thumbnails return at the cast.
        /// </summary>
        private void linkBrowser_Click(object sender, RoutedEventArgs e)
        {
            if (SearchResultList.Items.Count <= 0) return;
            if (SearchResultList.SelectedIndex < 0 || SearchResultList.SelectedIndex >= SearchResultList.Items.Count) return;

            int iCount = SearchResultList.Items.Count;
            if (iCount == 0) return;

            string strDownloadURL = null;
            string strEmbeddedURL = null;
            string strTitle = null;

            try
            {
                strDownloadURL = ((ThumbContainer.UserControl1)SearchResultList.Items[SearchResultList.SelectedIndex]).FileLink;
                strEmbeddedURL = ((ThumbContainer.UserControl1)SearchResultList.Items[SearchResultList.SelectedIndex]).EmbeddedLink;
                strTitle = ((ThumbContainer.UserControl1)SearchResultList.Items[SearchResultList.SelectedIndex]).MovieLabel.Text;
            }
            catch
            {
                return;
            }

            mainWindow.MakeVisible(mainWindow.ucPortalView);
            mainWindow.ucPortalView.SetURL(strDownloadURL);
        }

        /// <summary>
        /// Plays the selected thumbnail in the embedded frame and returns true. It returns false
        /// without changing the view when the host lookup fails, the selection is not a thumbnail,
        /// or the player core yields no stream URL. The stream URL is resolved through
        /// vsites2CorePlayer, so InitControl must have run first. The URL is then encoded into the
        /// player page address, and the main window switches to its playing state.
        /// </summary>
        public bool PlayerPlay()
        {
            if (InternetConnection() == false) return false;
            
            // Check selection
            if (SearchResultList.Items.Count <= 0) return false;
            if (SearchResultList.SelectedIndex < 0 || SearchResultList.SelectedIndex >= SearchResultList.Items.Count) return false;

            int iCount = SearchResultList.Items.Count;
            if (iCount == 0) return false;

            string strDownloadURL = null;
            string strEmbeddedURL = null;
            string strTitle = null;

            try
            {
                strDownloadURL = ((ThumbContainer.UserControl1)SearchResultList.Items[SearchResultList.SelectedIndex]).FileLink;
                strEmbeddedURL = ((ThumbContainer.UserControl1)SearchResultList.Items[SearchResultList.SelectedIndex]).EmbeddedLink;
                strTitle = ((ThumbContainer.UserControl1)SearchResultList.Items[SearchResultList.SelectedIndex]).MovieLabel.Text;
            }
            catch
            {
                return false;
            }

            // Stored before resolution, so btnAddURLtoDownload_Click can queue the page even when
            // playback fails below.
            sCurPlayerUrl = strDownloadURL;

            // Base player page address with its options. The encoded stream URL is appended after
            // the final url parameter, so that parameter has to stay last.
            string strPlayerUrl = "http://player.ralbevel.com/fp.php?width=510&height=380&autoplay=true" +
                                "&controls=true&logo=false&playlist=false&url=";

            // Get embedded streaming url
            this.vsites2PlayerItem = vsites2CorePlayer.GetVideoItemResult(sCurPlayerUrl).VideoItem;

            try
            {
                // Only the first video entry is used. A null item or an item without entries
                // throws here, and the method returns false.
                this.vsites2PlayerUrl = this.vsites2PlayerItem.Videos[0].Url;
            }
            catch (Exception ex)
            {
                return false;
            }

            // Encode stream url
            // The stream URL is passed as a single query value, so its own '&', '?' and '='
            // characters have to be percent-encoded, for example "a?b=1" becomes "a%3fb%3d1".
            string strEncodedStreamUrl = System.Web.HttpUtility.UrlEncode(this.vsites2PlayerUrl, System.Text.Encoding.ASCII);
            string strRawUrl = strPlayerUrl + strEncodedStreamUrl;

            // Play embedded URL
            try
            {
                // A failure to build the frame address is ignored, and the view still switches to
                // the player below.
                this.FlashFrame.Source = new System.Uri(strRawUrl);
            }
            catch { }

            // The main window shows the title, swaps its play button for stop, hides its duration
            // and slider rows, and replaces its logo grid with the player grid.
            mainWindow.playerInfoTitle.Text = strTitle;

            mainWindow.stackPlayerDuration.Visibility = Visibility.Collapsed;
            mainWindow.stackPlayerSlider.Visibility = Visibility.Collapsed;
            mainWindow.btnPlayer_Play.Visibility = Visibility.Collapsed;
            mainWindow.btnPlayer_Stop.Visibility = Visibility.Visible;
            mainWindow.mainGridLogo.Visibility = Visibility.Collapsed;
            mainWindow.mainGridPlayer.Visibility = Visibility.Visible;

            // Within this control the web player grid replaces the result list; PlayerStop
            // reverses both changes.
            this.gridSearchList.Visibility = Visibility.Collapsed;
            this.gridWebPlayer.Visibility = Visibility.Visible;
            return true;
        }

        /// <summary>
        /// Resets the frame to the player page without a stream and restores the result list and
        /// the main window's idle controls. It does nothing when the host lookup fails, so in that
        /// case the player stays shown.
        /// </summary>
        public void PlayerStop()
        {
            if (InternetConnection() == false) return;

            try
            {
                this.FlashFrame.Source = new System.Uri("http://player.ralbevel.com/fp.php");

                mainWindow.stackPlayerDuration.Visibility = Visibility.Visible;
                mainWindow.stackPlayerSlider.Visibility = Visibility.Visible;
                mainWindow.btnPlayer_Play.Visibility = Visibility.Visible;
                mainWindow.btnPlayer_Stop.Visibility = Visibility.Collapsed;
                mainWindow.mainGridLogo.Visibility = Visibility.Visible;
                mainWindow.mainGridPlayer.Visibility = Visibility.Collapsed;

                this.gridSearchList.Visibility = Visibility.Visible;
                this.gridWebPlayer.Visibility = Visibility.Collapsed;
            }
            catch { }
        }

        public void PlayerBack()
        {
        }

        public void PlayerNext()
        {
        }

        /// <summary>
        /// Also called with null arguments at the start of every search, so a playing video is
        /// stopped before the list is filled again.
        /// </summary>
        private void btnCloseWebPlayer_Click(object sender, RoutedEventArgs e)
        {
            PlayerStop();
        }

        /// <summary>
        /// Treats a successful DNS lookup of the player's host name as a working connection; any
        /// exception, such as no network or an unknown host, returns false. The lookup is
        /// synchronous and blocks the UI thread while it runs.
        /// </summary>
        private bool InternetConnection()
        {
            try
            {
                Dns.GetHostEntry("www.ralbevel.com");
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Queues the page URL of the item last sent to the player, which may differ from the
        /// current list selection; before anything has been played the value is null.
        /// </summary>
        private void btnAddURLtoDownload_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.ucDownload.AddItemToDownloadList(sCurPlayerUrl);
        }

        /// <summary>
        /// Empties the list and refreshes the buttons, which also collapses the context menu and
        /// clears the main window's count through CountItems.
        /// </summary>
        private void menuClearSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SearchResultList.Items.Clear();
                PlayerButtonCheck();
            }
            catch { }
        }

        private void SearchResultList_KeyDown(object sender, KeyEventArgs e)
        {
            // The modifier test is an exact match, so Ctrl+Delete clears the list but
            // Ctrl+Shift+Delete does not.
            if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Control)
                this.menuClearSearch_Click(null, null);
        }
    }
}
