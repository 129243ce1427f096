/*
 * Shows and edits the metadata of the items selected in whichever of the main window's two video
 * lists is visible, the file list or the DVD list. On opening, the fields are filled from the
 * selection and OK is disabled until a tag is edited or the cover is marked for deletion. OK
 * copies each non-empty field onto every selected item; track and year are copied only if they
 * parse as positive integers. The cover search opens wndCover and reloads the fields when that
 * dialog returns true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.IO;
using System.Media;
using System.Windows.Media.Imaging;

namespace iCon
{
	/// <summary>
	/// Interaction logic for wndVideoInformation.xaml
	/// </summary>

	public partial class wndVideoInformation : Window
	{
		private Window1 mainWindow;
		
		private bool bResetCover = true;
		/// <summary>
		/// Set by the Delete Cover button; OK then clears CoverLink on every selected item.
		/// </summary>
		private bool bDeleteCover;
		private string sOldCoverPath;

		public wndVideoInformation()
		{
			InitializeComponent();
			mainWindow = Application.Current.MainWindow as Window1;
			this.Owner = mainWindow;

			GetItemInfos();
			// Disabled after the fields are filled, so text assignments made while filling that
			// raise change handlers do not leave OK enabled.
			btnOK.IsEnabled = false;
		}

		/// <summary>
		/// Resets every field to a placeholder, then fills the fields only when exactly one item is
		/// selected. With three items selected, the fields stay "-" or blank, so OK applies only
		/// what the user types.
		/// </summary>
		void GetItemInfos()
		{		
			//General Info
			txtInfoTitle.Text = "-";
			txtInfoTitle2.Text = "-";
			txtMetaTitle.Text = "";
			txtMetaArtist.Text = "";
			txtMetaAlbum.Text = "";
			txtMetaTrack.Text = "";
			txtMetaYear.Text = "";
			txtInfoDuration.Text = "-";
			txtFormatType.Text = "-";
			txtFormatScreenSize.Text = "-";
			txtFormatBitrate.Text = "-";
			txtFormatFramerate.Text = "-";
			txtFormatDRM.Text = "-";
			txtSourcePath.Text = "-";

			//Is Viedos selected?
			if (mainWindow.ucConvertVideo.listViewVideoFiles.Visibility == Visibility.Visible)
			{
				// An empty selection returns early, which also skips the DVD branch below.
				if (mainWindow.ucConvertVideo.listViewVideoFiles.SelectedItems.Count <= 0)
				{
					return;
				}
				else
				{	
					int iCount = mainWindow.ucConvertVideo.listViewVideoFiles.SelectedItems.Count;
					// IndexOf followed by Items[iIndex] yields the first selected item itself;
					// "as" gives null if it is of another type.
					int iIndex = mainWindow.ucConvertVideo.listViewVideoFiles.Items.IndexOf(mainWindow.ucConvertVideo.listViewVideoFiles.SelectedItems[0]);
					VideoFileListData.VideoFileListItem oItem;
					oItem = mainWindow.ucConvertVideo.listViewVideoFiles.Items[iIndex] as VideoFileListData.VideoFileListItem;

					if (iCount == 1)
					{
						sOldCoverPath = oItem.CoverLink;
						// A null or empty cover link collapses the overview image border.
						if (oItem.CoverLink != null && oItem.CoverLink.Length > 0)
						{
							// Shown again after a reload that brought a cover.
							imageBorderOverview.Visibility = Visibility.Visible;
							try
							{
								// Uri rejects relative paths with an exception; the catch leaves
								// whatever image was shown before.
								imgCover.Source = new BitmapImage(new Uri(oItem.CoverLink));
								imgCoverOverview.Source = new BitmapImage(new Uri(oItem.CoverLink));
							}
							catch
							{
							}
						}
						else
						{
							imageBorderOverview.Visibility = Visibility.Collapsed;
						}
						
						//General Info
						txtInfoTitle.Text = oItem.FileName;
						txtInfoTitle2.Text = oItem.FileName;
						txtMetaTitle.Text = oItem.MetaTitle;
						txtMetaArtist.Text = oItem.MetaArtist;
						txtMetaAlbum.Text = oItem.MetaAlbum;
						txtMetaTrack.Text = oItem.MetaTrack;
						txtMetaYear.Text = oItem.MetaYear;
						txtInfoDuration.Text = oItem.FileDuration;

						//Format Info
						txtFormatType.Text = oItem.FileFormat;
						txtFormatScreenSize.Text = oItem.FileScreensize;
						txtFormatBitrate.Text = oItem.FileBitrate;
						txtFormatFramerate.Text = oItem.FileFramerate;
						txtFormatDRM.Text = "-";

						//Path Info
						txtSourcePath.Text = oItem.FileLink;
					}
				}
			}

			//Is DVD selected?
			if (mainWindow.ucConvertVideo.listViewVideoDVD.Visibility == Visibility.Visible)
			{
				if (mainWindow.ucConvertVideo.listViewVideoDVD.SelectedItems.Count <= 0)
				{
					return;
				}
				else
				{
					// Mirrors the file-list branch for DVD items, except that the format field is
					// fixed to "DVD".
					int iCount = mainWindow.ucConvertVideo.listViewVideoDVD.SelectedItems.Count;
					int iIndex = mainWindow.ucConvertVideo.listViewVideoDVD.Items.IndexOf(mainWindow.ucConvertVideo.listViewVideoDVD.SelectedItems[0]);
					VideoDVDListData.VideoDVDListItem oItem;
					oItem = mainWindow.ucConvertVideo.listViewVideoDVD.Items[iIndex] as VideoDVDListData.VideoDVDListItem;

					if (iCount == 1)
					{
						sOldCoverPath = oItem.CoverLink;
						if (oItem.CoverLink != null && oItem.CoverLink.Length > 0)
						{
							// Shown again after a reload that brought a cover.
							imageBorderOverview.Visibility = Visibility.Visible;
							try
							{
								imgCover.Source = new BitmapImage(new Uri(oItem.CoverLink));
								imgCoverOverview.Source = new BitmapImage(new Uri(oItem.CoverLink));
							}
							catch
							{
							}
						}
						else
						{
							imageBorderOverview.Visibility = Visibility.Collapsed;
						}

						//General Info
						txtInfoTitle.Text = oItem.FileName;
						txtInfoTitle2.Text = oItem.FileName;
						txtMetaTitle.Text = oItem.MetaTitle;
						txtMetaArtist.Text = oItem.MetaArtist;
						txtMetaAlbum.Text = oItem.MetaAlbum;
						txtMetaTrack.Text = oItem.MetaTrack;
						txtMetaYear.Text = oItem.MetaYear;
						txtInfoDuration.Text = oItem.FileDuration;

						//Format Info
						txtFormatType.Text = "DVD";
						txtFormatScreenSize.Text = oItem.FileScreensize;
						txtFormatBitrate.Text = oItem.FileBitrate;
						txtFormatFramerate.Text = oItem.FileFramerate;
						txtFormatDRM.Text = "-";

						//Path Info
						txtSourcePath.Text = oItem.FileLink;
					}
				}
			}
		}

		#region General

		private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// DragMove needs the left button held down, which this handler guarantees, and lets
			// the window be dragged from any part of its surface.
			DragMove();
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		private void btnOpenFolder_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The folder is the text before the last backslash, so "C:\Videos\a.mp4" opens
				// "C:\Videos". The "-" placeholder has no backslash, so LastIndexOf returns -1,
				// Remove throws, and the catch ignores the click.
				System.Diagnostics.Process.Start("explorer", txtSourcePath.Text.Remove(txtSourcePath.Text.LastIndexOf("\\")));
			}
			catch
			{
			}
		}

		#endregion

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			#region Video Files
			// Edits go to every selected item, not only the first one, whose values were shown.
			if (mainWindow.ucConvertVideo.listViewVideoFiles.Visibility == Visibility.Visible)
			{
				if (mainWindow.ucConvertVideo.listViewVideoFiles.SelectedItems.Count <= 0)
				{
					// Returns without setting DialogResult, so the window stays open.
					return;
				}
				else
				{
					int iCount = mainWindow.ucConvertVideo.listViewVideoFiles.SelectedItems.Count;
					for (int i = 0; i < iCount; i++)
					{
						int iIndex = mainWindow.ucConvertVideo.listViewVideoFiles.Items.IndexOf(mainWindow.ucConvertVideo.listViewVideoFiles.SelectedItems[i]);
						VideoFileListData.VideoFileListItem oItem;
						oItem = mainWindow.ucConvertVideo.listViewVideoFiles.Items[iIndex] as VideoFileListData.VideoFileListItem;

						//Delete Cover
						if (bDeleteCover == true)
						{
							oItem.CoverLink = null;
						}

						//Meta Title
						if (txtMetaTitle.Text != null && txtMetaTitle.Text.Length >= 1)
						{
							oItem.MetaTitle = txtMetaTitle.Text;
						}
						//Meta Artist
						if (txtMetaArtist.Text != null && txtMetaArtist.Text.Length >= 1)
						{
							oItem.MetaArtist = txtMetaArtist.Text;
						}
						//Meta Album
						if (txtMetaAlbum.Text != null && txtMetaAlbum.Text.Length >= 1)
						{
							oItem.MetaAlbum = txtMetaAlbum.Text;
						}
						//Meta Track
						if (txtMetaTrack.Text != null && txtMetaTrack.Text.Length >= 1)
						{
							Int32 iTmp = 0;
							try
							{
								// For example, "07" parses to 7 and is stored as typed, "07". Text
								// such as "abc", or a value beyond Int32, throws and leaves iTmp
								// at 0. Zero or negative numbers are not stored either.
								iTmp = Convert.ToInt32(txtMetaTrack.Text, 10);
							}
							catch
							{
							}
							if (iTmp > 0)
							{
								oItem.MetaTrack = txtMetaTrack.Text;
							}
						}
						//Meta Year
						if (txtMetaYear.Text != null && txtMetaYear.Text.Length >= 1)
						{
							Int32 iTmp = 0;
							try
							{
								// Same rule as the track: the typed text is stored only if it
								// parses to a positive base-10 integer.
								iTmp = Convert.ToInt32(txtMetaYear.Text, 10);
							}
							catch
							{
							}
							if (iTmp > 0)
							{
								oItem.MetaYear = txtMetaYear.Text;
							}
						}
					}
				}
			}
			#endregion

			#region DVD
			// Applies the same rules as the file branch to each selected DVD item.
			if (mainWindow.ucConvertVideo.listViewVideoDVD.Visibility == Visibility.Visible)
			{
				if (mainWindow.ucConvertVideo.listViewVideoDVD.SelectedItems.Count <= 0)
				{
					return;
				}
				else
				{
					int iCount = mainWindow.ucConvertVideo.listViewVideoDVD.SelectedItems.Count;
					for (int i = 0; i < iCount; i++)
					{
						int iIndex = mainWindow.ucConvertVideo.listViewVideoDVD.Items.IndexOf(mainWindow.ucConvertVideo.listViewVideoDVD.SelectedItems[i]);
						VideoDVDListData.VideoDVDListItem oItem;
						oItem = mainWindow.ucConvertVideo.listViewVideoDVD.Items[iIndex] as VideoDVDListData.VideoDVDListItem;

						//Delete Cover
						if (bDeleteCover == true)
						{
							oItem.CoverLink = null;
						}

						//Meta Title
						if (txtMetaTitle.Text != null && txtMetaTitle.Text.Length >= 1)
						{
							oItem.MetaTitle = txtMetaTitle.Text;
						}
						//Meta Artist
						if (txtMetaArtist.Text != null && txtMetaArtist.Text.Length >= 1)
						{
							oItem.MetaArtist = txtMetaArtist.Text;
						}
						//Meta Album
						if (txtMetaAlbum.Text != null && txtMetaAlbum.Text.Length >= 1)
						{
							oItem.MetaAlbum = txtMetaAlbum.Text;
						}
						//Meta Track
						if (txtMetaTrack.Text != null && txtMetaTrack.Text.Length >= 1)
						{
							Int32 iTmp = 0;
							try
							{
                                iTmp = Convert.ToInt32(txtMetaTrack.Text, 10);
							}
							catch
							{
							}
							if (iTmp > 0)
							{
								oItem.MetaTrack = txtMetaTrack.Text;
							}
						}
						//Meta Year
						if (txtMetaYear.Text != null && txtMetaYear.Text.Length >= 1)
						{
							Int32 iTmp = 0;
							try
							{
                                iTmp = Convert.ToInt32(txtMetaYear.Text, 10);
							}
							catch
							{
							}
							if (iTmp > 0)
							{
								oItem.MetaYear = txtMetaYear.Text;
							}
						}
					}
				}
			}
			#endregion

			// Reached only if no visible list had an empty selection.
			DialogResult = true;
		}

		private void btnDeleteCover_Click(object sender, RoutedEventArgs e)
		{
			// Takes effect only when OK is pressed; until then the items keep their covers.
			bDeleteCover = true;
			btnOK.IsEnabled = true;
		}

		private void MetaTags_Changed(object sender, TextChangedEventArgs e)
		{
			btnOK.IsEnabled = true;
		}

        private void btnSearchCover_Click(object sender, RoutedEventArgs e)
        {
            iCon.wndCover cover = new iCon.wndCover();
            // A true result reloads every field from the item, which replaces any edits typed but
            // not yet applied.
            bool? result = cover.ShowDialog();
            if ( result == true && result != null )
            {
                GetItemInfos();
            }
        }
    }
}
