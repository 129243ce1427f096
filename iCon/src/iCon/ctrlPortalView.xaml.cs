/*
 * Embeds a Windows Forms WebBrowser in a WPF grid through a WindowsFormsHost, rebuilding both on
 * each SetURL call and keeping that URL as the home page. Each completed load records the current
 * address and syncs the back and forward buttons with the browser history. The navigation buttons
 * drive the browser, and the download button passes the last loaded address to the main window's
 * download control. When the browser area becomes visible, the main window's player and menu
 * playback controls are disabled.
 */
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace iCon
{
    /// <summary>
    /// Interaction logic for ctrlPortalView.xaml
    /// </summary>

    public partial class ctrlPortalView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Resolved once at construction; "as" yields null if the application's main window is not
        /// a Window1.
        /// </summary>
        private Window1 mainWindow;
        private System.Windows.Forms.WebBrowser browser;
        private WindowsFormsHost host;
        /// <summary>
        /// Set only when SetURL receives a non-null URL; the Home button navigates back to it.
        /// </summary>
        private string sHomeUrl;
        /// <summary>
        /// Address of the last completed document, null until the first load completes; this is
        /// what the download button sends.
        /// </summary>
        private string sCurUrl;

        public ctrlPortalView()
        {
            InitializeComponent();
            mainWindow = System.Windows.Application.Current.MainWindow as Window1;
        }

        /// <summary>
        /// Replaces the browser and its host on each call. The first call disposes a null browser,
        /// and that exception is swallowed. A null URL leaves the control with no usable browser.
        /// </summary>
        public void SetURL(string sURL)
        {
            // Teardown order is browser, host removal, host disposal; a throw at any step skips
            // the steps after it.
            try
            {
                browser.Dispose();
                webGrid.Children.Remove(host);
                host.Dispose();
            }
            catch
            {
            }
            
            if (sURL == null)
            {
                return;
            }
            sHomeUrl = sURL;

            browser = new System.Windows.Forms.WebBrowser();
            // Keeps script errors on loaded pages from raising error dialogs.
            browser.ScriptErrorsSuppressed = true;
            browser.NewWindow += new System.ComponentModel.CancelEventHandler(browser_NewWindow);
            browser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(browser_DocumentCompleted);
            // Navigation starts before the browser is placed in its host; the host is attached
            // right after.
            browser.Navigate(sURL);

            host = new WindowsFormsHost();
            host.Child = browser;

            // The host of any earlier browser was removed above, so webGrid holds only this one.
            webGrid.Children.Add(host);
        }

        /// <summary>
        /// Cancelling stops any link or script that would open a new window; that page is not
        /// loaded in this browser either.
        /// </summary>
        void browser_NewWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
        }

        void browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // WebBrowser raises DocumentCompleted once per frame, and reading browser.Url rather
            // than the event's Url keeps the top-level address.
            sCurUrl = browser.Url.AbsoluteUri;

            // Refreshed after every completed load, so the buttons follow the browser history as
            // it changes.
            if (browser.CanGoBack == true)
            {
                btnNavBack.IsEnabled = true;
            }
            else
            {
                btnNavBack.IsEnabled = false;
            }
            if (browser.CanGoForward == true)
            {
                btnNavNext.IsEnabled = true;
            }
            else
            {
                btnNavNext.IsEnabled = false;
            }
        }

        private void btnNavNext_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The browser is null until SetURL succeeds, and the catch makes the click do nothing
            // in that case.
            try
            {
                browser.GoForward();
            }
            catch
            {
            }
        }

        private void btnNavBack_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                browser.GoBack();
            }
            catch
            {
            }
        }

        private void btnNavHome_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {   
                browser.Navigate(sHomeUrl);
            }
            catch
            {
            }
        }

        private void btnAddURLtoDownload_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Passes sCurUrl as it stands, including null if no page has finished loading.
            mainWindow.ucDownload.AddItemToDownloadList(sCurUrl);
        }

        private void LayoutRootBrowser_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {   
            // Only becoming visible acts; hiding the browser leaves these controls disabled.
            if (this.LayoutRootBrowser.IsVisible == true) //checks if it is visible
            {
                mainWindow.btnPlayer_Back.IsEnabled = false;
                mainWindow.btnPlayer_Next.IsEnabled = false;
                mainWindow.btnPlayer_Play.IsEnabled = false;
                mainWindow.mainMenu_Back.IsEnabled = false;
                mainWindow.mainMenu_Next.IsEnabled = false;
                mainWindow.mainMenu_Play.IsEnabled = false;
            }
        }
    }
}
