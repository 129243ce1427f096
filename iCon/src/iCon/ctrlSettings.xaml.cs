using System.Windows.Controls;

namespace iCon
{
    /// <summary>
    /// Interaction logic for ctrlSettings.xaml
    /// </summary>
    /// <remarks>
    /// The download and search tabs read the Nico Video login and the auto-start choice from here.
    /// </remarks>
    public partial class ctrlSettings : UserControl
    {
        // pass phrase of the password stored in the registry
        private const string sPassPhrase = "iConSettings";

        private Window1 mainWindow;

        public ctrlSettings()
        {
            InitializeComponent();

            mainWindow = System.Windows.Application.Current.MainWindow as Window1;
        }

        /// <summary>
        /// Reads the Nico Video login and the auto-start choice saved by CloseControl.
        /// </summary>
        public void InitControl()
        {
            string sSubKey = mainWindow.g_sAppRegKey + @"\Settings";
            // Any failure in this block, such as a missing key (null key) or a missing value,
            // drops into the catch, which writes the current login and auto-start choice as new
            // defaults through CloseControl.
            try
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(sSubKey);
                txtBox_NicoEmailAddress.Text = (string)key.GetValue("NicoEmail");
                pwd_NicoPassword.Password = Encryption.DecryptString((string)key.GetValue("NicoPassword"), sPassPhrase);
                // StartDownload is stored as the string "0" or "1"; only "1" checks it, so any
                // other value keeps the XAML default of unchecked.
                if (key.GetValue("StartDownload").ToString() == "1")
                {
                    checkBoxStartDownload.IsChecked = true;
                }
            }
            catch
            {
                CloseControl();
            }
        }

        /// <summary>
        /// Saves the Nico Video login and the auto-start choice under the same key InitControl
        /// reads, so they persist to the next start.
        /// </summary>
        public void CloseControl()
        {
            string sSubKey = mainWindow.g_sAppRegKey + @"\Settings";
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(sSubKey);
            key.SetValue("NicoEmail", txtBox_NicoEmailAddress.Text);
            key.SetValue("NicoPassword", Encryption.EncryptString(pwd_NicoPassword.Password, sPassPhrase));
            if (checkBoxStartDownload.IsChecked == true)
            {
                key.SetValue("StartDownload", "1");
            }
            else
            {
                key.SetValue("StartDownload", "0");
            }
        }
    }
}
