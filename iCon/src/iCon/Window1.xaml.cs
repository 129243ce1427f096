/*
 * Runs the application's main window. The constructor makes it the main window, shows a splash,
 * reads registry, cover-folder and version settings, and creates the video-sites core and portal
 * watcher before InitializeComponent builds the tabs. Window_Loaded starts each tab in its own try
 * block and records which ones started, so Window_Closing saves settings only for those. Closing
 * asks for confirmation while any busy flag is set, then launches a downloaded installer. Tab
 * buttons go through MakeVisible, player buttons act on the visible photo or search tab, and the
 * update menu asks a configured URL for an installer address.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

using HDX4VideoSites.VideoSites2;
using Ralbevel.Common;
using Ralbevel.Util.ExceptionReporter;

namespace iCon
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        // registry base key "Software\<Company>\<Title>" of the tabs' settings
        public string g_sAppRegKey;
        // cover cache folder, ends with a backslash (wndCover appends file names)
        public string g_sCoverPath;
        // installer downloaded by wndUpdate, started when the window closes
        public string g_sUpdateInstaller = null;

        // busy flags of the tabs, asked before closing
        public bool g_bConvertPhoto = false;
        public bool g_bDownloadVideo = false;
        public bool g_bConvertAudio = false;
        public bool g_bConvertVideo = false;

        // versions shown by wndAbout
        public string sAPPINSTALL_VERSION;
        /// <summary>
        /// Taken from the assembly version of the loaded VideoSites2Core, not from the installer.
        /// </summary>
        public string sVIDEOSITES_VERSION;

        public VideoSites2Core vsites2Core;
        public BelveVex.CVideoSitesWatcher PortalChecker;

        /// <summary>
        /// Shown in the constructor and closed at the end of Window_Loaded, after every tab's
        /// InitControl has either run or failed.
        /// </summary>
        private splashScreen splash;

        // which InitControl ran, so only those get their CloseControl
        private bool bInitDownload = false;
        private bool bInitMediaSearch = false;
        private bool bInitConvertPhoto = false;
        private bool bInitSettings = false;

        public Window1()
        {
            // The tab controls read Application.Current.MainWindow in their constructors,
            // so this window has to be the main window before InitializeComponent builds them.
            Application.Current.MainWindow = this;

            splash = new splashScreen();
            splash.Show();

            g_sAppRegKey = AppHelper.Instance.RegistryPath;
            g_sCoverPath = AppHelper.Instance.GetUserProgramDataFolder("Cover", true) + @"\";
            sAPPINSTALL_VERSION = AppHelper.Instance.InstallerVersion;
            sVIDEOSITES_VERSION = typeof(VideoSites2Core).Assembly.GetName().Version.ToString();

            // Init runs here, before InitializeComponent, so the core already exists when the tab
            // controls are constructed.
            vsites2Core = new VideoSites2Core(false);
            vsites2Core.Init();
            PortalChecker = new BelveVex.CVideoSitesWatcher();

            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Each tab starts on its own; one that fails (e.g. its engine's licence is refused)
            // is reported and the others still start.
            try
            {
                ucDownload.InitControl();
                bInitDownload = true;
            }
            catch (Exception ex)
            {
                new EMExceptionReporter(ex);
            }

            try
            {
                ucMediaSearch.InitControl();
                bInitMediaSearch = true;
            }
            catch (Exception ex)
            {
                new EMExceptionReporter(ex);
            }

            try
            {
                ucConvertPhoto.InitControl();
                bInitConvertPhoto = true;
            }
            catch (Exception ex)
            {
                // Only the photo tab is disabled when its start fails; the other tabs stay enabled
                // even if their InitControl threw.
                ucConvertPhoto.IsEnabled = false;
                new EMExceptionReporter(ex);
            }

            try
            {
                // The audio and video tabs set no flag, because Window_Closing calls no
                // CloseControl for them whether or not they started.
                ucConvertAudio.InitControl();
            }
            catch (Exception ex)
            {
                new EMExceptionReporter(ex);
            }

            try
            {
                ucConvertVideo.InitControl();
            }
            catch (Exception ex)
            {
                new EMExceptionReporter(ex);
            }

            try
            {
                ucSettings.InitControl();
                bInitSettings = true;
            }
            catch (Exception ex)
            {
                new EMExceptionReporter(ex);
            }

            // Always reached, since every tab's failure is caught above.
            splash.Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // If the dialog is not accepted, closing is cancelled before any settings are saved or
            // any installer is started.
            if (g_bConvertPhoto || g_bDownloadVideo || g_bConvertAudio || g_bConvertVideo)
            {
                // iCon.xml load
                string sExecPath = AppDomain.CurrentDomain.BaseDirectory + "iCon.xml";
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(sExecPath);
                // The question text is the MSG_CLOSE_BUSY attribute of iCon.xml beside the exe,
                // which is loaded again on each busy close.
                XmlNode nodeAttributeRet = xmlDoc.DocumentElement.SelectSingleNode("/iCon/Messages/@MSG_CLOSE_BUSY");

                wndClosing dlgClosing = new wndClosing(nodeAttributeRet.Value);
                if (dlgClosing.ShowDialog() != true)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // save settings
            if (bInitDownload) ucDownload.CloseControl();
            if (bInitMediaSearch) ucMediaSearch.CloseControl();
            if (bInitConvertPhoto) ucConvertPhoto.CloseControl();
            if (bInitSettings) ucSettings.CloseControl();

            // start the downloaded update
            if (g_sUpdateInstaller != null)
            {
                // Started only after the settings are saved; the window still goes on closing
                // afterwards.
                Process.Start(g_sUpdateInstaller);
            }
        }

        /// <summary>
        /// Shows the given tab control and hides the others.
        /// </summary>
        public void MakeVisible(UserControl control)
        {
            // Every listed control is collapsed except the one passed, so passing a control that
            // is not in this array collapses all seven.
            UserControl[] aTabs = { ucConvertAudio, ucConvertVideo, ucConvertPhoto, ucDownload, ucMediaSearch, ucPortalView, ucSettings };
            foreach (UserControl tab in aTabs)
            {
                tab.Visibility = (tab == control) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #region Tabs

        private void btnTabAudio_Click(object sender, RoutedEventArgs e)
        {
            MakeVisible(ucConvertAudio);
        }

        private void btnTabVideo_Click(object sender, RoutedEventArgs e)
        {
            MakeVisible(ucConvertVideo);
        }

        private void btnTabPhoto_Click(object sender, RoutedEventArgs e)
        {
            MakeVisible(ucConvertPhoto);
        }

        private void btnTabDownload_Click(object sender, RoutedEventArgs e)
        {
            MakeVisible(ucDownload);
        }

        private void btnTabSearch_Click(object sender, RoutedEventArgs e)
        {
            MakeVisible(ucMediaSearch);
        }

        private void btnTabSettings_Click(object sender, RoutedEventArgs e)
        {
            MakeVisible(ucSettings);
        }

        #endregion

        #region Player

        // The buttons and the Player menu act on the visible tab that has a player.

        private void btnPlayer_Play_Click(object sender, RoutedEventArgs e)
        {
            // The photo tab is checked first; when neither the photo nor the search tab is
            // visible, the click does nothing.
            if (ucConvertPhoto.Visibility == Visibility.Visible) ucConvertPhoto.PlayerPlay();
            else if (ucMediaSearch.Visibility == Visibility.Visible) ucMediaSearch.PlayerPlay();
        }

        private void btnPlayer_Stop_Click(object sender, RoutedEventArgs e)
        {
            if (ucConvertPhoto.Visibility == Visibility.Visible) ucConvertPhoto.PlayerStop();
            else if (ucMediaSearch.Visibility == Visibility.Visible) ucMediaSearch.PlayerStop();
        }

        private void btnPlayer_Back_Click(object sender, RoutedEventArgs e)
        {
            if (ucConvertPhoto.Visibility == Visibility.Visible) ucConvertPhoto.PlayerBack();
            else if (ucMediaSearch.Visibility == Visibility.Visible) ucMediaSearch.PlayerBack();
        }

        private void btnPlayer_Next_Click(object sender, RoutedEventArgs e)
        {
            if (ucConvertPhoto.Visibility == Visibility.Visible) ucConvertPhoto.PlayerNext();
            else if (ucMediaSearch.Visibility == Visibility.Visible) ucMediaSearch.PlayerNext();
        }

        #endregion

        #region Menu

        private void mainMenu_Exit_Click(object sender, RoutedEventArgs e)
        {
            // Goes through Window_Closing, so the busy check, the settings save and the installer
            // start apply here as well.
            this.Close();
        }

        private void mainMenu_About_Click(object sender, RoutedEventArgs e)
        {
            wndAbout dlgAbout = new wndAbout();
            dlgAbout.ShowDialog();
        }

        private void mainMenu_Update_Click(object sender, RoutedEventArgs e)
        {
            // UpdateUrl (App.config) is a format of {0} the product id and {1} the version; it
            // answers with the installer's address. Empty: no request, wndUpdate shows "no update".
            string sUpdateUrl = System.Configuration.ConfigurationManager.AppSettings["UpdateUrl"];
            // A failed request leaves it null too, so wndUpdate sees the same value as it does
            // with an empty setting.
            string sAnswer = null;
            if (!string.IsNullOrEmpty(sUpdateUrl))
            {
                // The assembly description is the product id that fills {0} of the format.
                AssemblyDescriptionAttribute asm_description_attr = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyDescriptionAttribute));
                string sVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                // The installer version reported by AppHelper takes the place of the assembly
                // version whenever it is present.
                if (sAPPINSTALL_VERSION != null)
                {
                    sVersion = sAPPINSTALL_VERSION;
                }

                try
                {
                    WebClient client = new WebClient();
                    // Trimmed so that surrounding whitespace or a trailing newline from the server
                    // does not become part of the installer address.
                    sAnswer = client.DownloadString(string.Format(sUpdateUrl, asm_description_attr.Description, sVersion)).Trim();
                }
                catch
                {
                }
            }

            // After a finished download wndUpdate has set g_sUpdateInstaller; closing starts it.
            wndUpdate dlgUpdate = new wndUpdate(sAnswer);
            // An accepted dialog only asks the window to close; if a tab is busy and the close is
            // then cancelled, the installer does not start.
            if (dlgUpdate.ShowDialog() == true)
            {
                this.Close();
            }
        }

        #endregion
    }
}
