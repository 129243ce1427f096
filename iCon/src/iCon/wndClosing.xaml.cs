/*
 * A modal message dialog owned by the main window that shows the caller's text and reports OK as
 * true and Cancel as false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace iCon
{
	/// <summary>
	/// Interaction logic for wndClosing.xaml
	/// </summary>
	
	public partial class wndClosing : Window
	{
		private Window1 mainWindow;

		public wndClosing(string message)
		{
			InitializeComponent();
			mainWindow = Application.Current.MainWindow as Window1;
			this.Owner = mainWindow;
			txtMessage.Text = message;
		}

		#region General

        private void btnAboutOK_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes a window shown with ShowDialog and makes ShowDialog
			// return this value.
			this.DialogResult = true;
		}

		private void btnAboutCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		#endregion
	}
}
