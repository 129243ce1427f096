/*
 * Dialog that edits the photo-conversion settings stored on the main window's ucConvertPhoto
 * control. Window_Loaded copies the stored indices and 0/1 flags into the controls, then disables
 * OK. Each change handler re-enables OK. btnOK_Click writes every value back and closes, and Reset
 * changes only the controls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Microsoft.Win32;


namespace iCon
{
	public partial class wndPhotoSettings : Window
	{
		/// <summary>
		/// This is null when the application's main window is not a Window1, and every later access
		/// would then throw.
		/// </summary>
		Window1 mainWindow;

		public wndPhotoSettings()
		{
			this.InitializeComponent();

			// Insert code required on object creation below this point.
			mainWindow = System.Windows.Application.Current.MainWindow as Window1;
			this.Owner = mainWindow;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				txtOutputFormat.Text = mainWindow.ucConvertPhoto.comboFormat.Text;
			}
			catch { }

			try
			{
				comboSize.Items.Clear();
			}
			catch { }
			// The list is rebuilt on each load, so it mirrors the current resolutionArray.
			for (int i = 0; i < mainWindow.ucConvertPhoto.resolutionArray.Count; i++)
			{
				comboSize.Items.Add(mainWindow.ucConvertPhoto.resolutionArray[i]);
			}			
			comboSize.SelectedIndex = mainWindow.ucConvertPhoto.iSetComboResolution;

			// Each flag is tested on its own. If none equals 1, the radios keep their XAML state.
			if (mainWindow.ucConvertPhoto.iSetBlackBorder == 1)
			{
				radioBlackBorder.IsChecked = true;
			}
			if (mainWindow.ucConvertPhoto.iSetCutBorder == 1)
			{
				radioCutBorder.IsChecked = true;
			}
			if (mainWindow.ucConvertPhoto.iSetStretchBorder == 1)
			{
				radioStretchBorder.IsChecked = true;
			}

			comboOptimize.SelectedIndex = mainWindow.ucConvertPhoto.iSetComboOptimize;

			optimizeSlider.Value = mainWindow.ucConvertPhoto.iSetOptimizeValue;

			// Cleared first, so only the value 1 checks the box.
			checkBoxAutoColor.IsChecked = false;
			if (mainWindow.ucConvertPhoto.iSetAutoColor == 1)
			{
				checkBoxAutoColor.IsChecked = true;
			}

			if (comboOptimize.SelectedIndex == 0)//calidad
			{
				stackOptimize.IsEnabled = true;
				checkBoxAutoColor.IsEnabled = true;
			}
			else
			{
				stackOptimize.IsEnabled = false;
				checkBoxAutoColor.IsEnabled = false;
			}
			// The assignments above raise the change handlers, which enable OK. Disabling it last
			// keeps OK off until the user really edits something.
			btnOK.IsEnabled = false;
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			// Each radio is stored as 1 or 0, so the flags follow whichever radios are checked.
			mainWindow.ucConvertPhoto.iSetComboResolution = comboSize.SelectedIndex;

			if (radioBlackBorder.IsChecked == true)
			{                
				mainWindow.ucConvertPhoto.iSetBlackBorder = 1;               
            }
			else
			{                
				mainWindow.ucConvertPhoto.iSetBlackBorder = 0;               
            }

			if (radioCutBorder.IsChecked == true)
			{             
				mainWindow.ucConvertPhoto.iSetCutBorder = 1;               
            }
			else
			{               
				mainWindow.ucConvertPhoto.iSetCutBorder = 0;               
            }

			if (radioStretchBorder.IsChecked == true)
			{               
				mainWindow.ucConvertPhoto.iSetStretchBorder = 1;             
            }
			else
			{               
				mainWindow.ucConvertPhoto.iSetStretchBorder = 0;               
            }

			mainWindow.ucConvertPhoto.iSetComboOptimize = comboOptimize.SelectedIndex;

			// The slider's double is truncated toward zero, so 79.6 is stored as 79.
			mainWindow.ucConvertPhoto.iSetOptimizeValue = (int)optimizeSlider.Value;

			if (checkBoxAutoColor.IsChecked == true)
			{               
				mainWindow.ucConvertPhoto.iSetAutoColor = 1;
            }
			else
			{
				mainWindow.ucConvertPhoto.iSetAutoColor = 0;               
            }

			this.Close();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
		}

		private void btnReset_Click(object sender, RoutedEventArgs e)
		{			
			// Defaults are applied to the controls only. Their change events enable OK, and
			// nothing reaches ucConvertPhoto unless OK is pressed.
			comboSize.SelectedIndex = 4;
			comboOptimize.SelectedIndex = 1;
			optimizeSlider.Value = 80;
			checkBoxAutoColor.IsChecked = true;
			radioCutBorder.IsChecked = true;
		}

		private void comboSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// This event can fire while the XAML is still loading, before btnOK is assigned. The
			// catch swallows that case.
			try
			{
				btnOK.IsEnabled = true;
			}
			catch (Exception) { }
		}

		private void radioCutBorder_Click(object sender, RoutedEventArgs e)
		{
			btnOK.IsEnabled = true;
		}

		private void radioBlackBorder_Click(object sender, RoutedEventArgs e)
		{
			btnOK.IsEnabled = true;
		}

		private void radioStretchBorder_Click(object sender, RoutedEventArgs e)
		{
			btnOK.IsEnabled = true;
		}

		private void comboOptimize_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{				
				// This is the same rule as in Window_Loaded: the slider and auto-color box are
				// enabled only for index 0.
				if (comboOptimize.SelectedIndex == 0)//quality
				{
					stackOptimize.IsEnabled = true;
					checkBoxAutoColor.IsEnabled = true;
				}
				else
				{
					stackOptimize.IsEnabled = false;
					checkBoxAutoColor.IsEnabled = false;
				}

				btnOK.IsEnabled = true;
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Moving the slider enables OK, as every other edit does.
		/// </summary>
		private void optimizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			try
			{
				btnOK.IsEnabled = true;
			}
			catch (Exception) { }
		}

		private void checkBoxAutoColor_Click(object sender, RoutedEventArgs e)
		{
			btnOK.IsEnabled = true;
		}
	}
}
