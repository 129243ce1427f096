using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Reflection;


namespace iCon
{
    /// <summary>
    /// Interaction logic for wndAbout.xaml
    /// </summary>
    public partial class wndAbout : Window
    {
        /// <summary>
        /// Cast from Application.Current.MainWindow; the constructor reads its logo and version
        /// fields, so the main window must be a Window1.
        /// </summary>
        private Window1 mainWindow;

        public wndAbout()
        {
            InitializeComponent();

            this.mainWindow = System.Windows.Application.Current.MainWindow as Window1;
            // Setting the owner ties this dialog to the main window.
            this.Owner = this.mainWindow;

            this.imgLogo.Source = this.mainWindow.imgMainLogo.Source;


            // Hyperlink
            AssemblyTrademarkAttribute asm_trademark_attr = (AssemblyTrademarkAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTrademarkAttribute));
            this.txtLink.Text = asm_trademark_attr.Trademark;


            // Produkt-Name
            AssemblyTitleAttribute asm_title_attr = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
            this.txtProduct.Text = asm_title_attr.Title;


            // Version
            this.txtVersionNr.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // An install version from the main window, when it is not null, replaces the assembly
            // version shown just above.
            if (mainWindow.sAPPINSTALL_VERSION != null)
            {
                this.txtVersionNr.Text = mainWindow.sAPPINSTALL_VERSION;
            }

            this.txtVideoSitesVersionNr.Text = this.mainWindow.sVIDEOSITES_VERSION;

            // Copyright
            AssemblyCopyrightAttribute asm_copyright_attr = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute));
            this.txtCopyright.Text = asm_copyright_attr.Copyright;
        }

        private void btnAboutOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a dialog opened with ShowDialog and returns true to the
            // caller.
            this.DialogResult = true;
        }

        private void txtLink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GoToWebPage(this.txtLink.Text);
        }

        //# go to web page if requested by user
        private void GoToWebPage(string WebUrl)
        {
            // The URL is passed as the file name to start; a start failure is swallowed and the
            // Process object is disposed either way.
            Process webPage = new Process();
            webPage.StartInfo.FileName = WebUrl;
            try
            {
                webPage.Start();
            }
            catch
            {
            }
            webPage.Dispose();
        }

    }
}
