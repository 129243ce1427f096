using System.Windows;

namespace iCon
{
    /// <summary>
    /// Interaction logic for wndMessage.xaml
    /// </summary>
    public partial class wndMessage : Window
    {
        public wndMessage(string message)
        {
            InitializeComponent();

            // Owned by the main window (CenterOwner) when that is a Window1.
            Window1 mainWindow = Application.Current.MainWindow as Window1;
            if (mainWindow != null)
            {
                this.Owner = mainWindow;
            }
            txtMessage.Text = message;
        }

        /// <summary>
        /// Hides the OK row; the caller shows the window while it works and closes it itself.
        /// </summary>
        public void HideButtons()
        {
            stackButtons.Visibility = Visibility.Collapsed;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
