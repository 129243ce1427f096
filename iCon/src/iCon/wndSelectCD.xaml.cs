/*
 * Shows the matching CD entries from a freedb query and lets the user accept one of them or
 * cancel. The choice is left as the list box selection, and the accept or cancel outcome is
 * returned to the caller through DialogResult.
 */
using System.Windows;
using System.Windows.Resources;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace iCon
{
    /// <summary>
    /// Interaction logic for wndSelectCD.xaml
    /// </summary>
    public partial class wndSelectCD : Window
    {
        private Window1 mainWindow;

        public wndSelectCD(Freedb2.QueryResultCollection qrc)
        {
            this.InitializeComponent();

            mainWindow = System.Windows.Application.Current.MainWindow as Window1;
            this.Owner = mainWindow;

            foreach (Freedb2.QueryResult i in qrc)
            {
                // Each QueryResult is added as is, so the list shows whatever text its ToString or
                // the list template produces.
                listboxCDEntries.Items.Add(i);
            }
            // Accept stays disabled until the user selects an entry.
            btnSelectCD.IsEnabled = false;
        }

        private void btnSelectCD_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btnCancelCDSelect_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void listboxCDEntries_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selection change enables accept, and nothing disables it again.
            btnSelectCD.IsEnabled = true;
        }

        private void listboxCDEntries_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click on empty space with no entry selected accepts nothing.
            if (listboxCDEntries.SelectedItem == null)
            {
                return;
            }
            this.DialogResult = true;
        }
    }
}
