/*
 * Shows a dialog with one photo's details: a preview image and the item's name, format,
 * resolution, size, dates, camera and source path. The window can be dragged from anywhere, and a
 * button opens the photo's folder in Explorer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Diagnostics;
using System.Windows.Threading;


namespace iCon
{
    /// <summary>
    /// Interaction logic for wndPhotoInformation.xaml
    /// </summary>
    public partial class wndPhotoInformation : Window
    {
        private Window1 mainWindow;

        public wndPhotoInformation(PhotoFileListData.PhotoFileListItem pitem)
        {
            InitializeComponent();

            this.mainWindow = System.Windows.Application.Current.MainWindow as Window1;
            this.Owner = this.mainWindow;

            // The BitmapImage needs FileLink to be a valid URI. Image.FromFile throws on a file it
            // can't open as an image, so the preview is set only when both succeed. Otherwise the
            // catch leaves the preview empty while the text fields are still filled.
            try
            {
                BitmapImage bi = new BitmapImage(new Uri(pitem.FileLink));
                System.Drawing.Image.FromFile(pitem.FileLink).Dispose();

                this.imgCover.Source = bi;
            }
            catch
            {
            }

            this.txtInfoTitle.Text = pitem.FileName;
            this.txtInfoFormat.Text = pitem.FileFormat;
            this.txtInfoResolution.Text = pitem.FileResolution;
            this.txtInfoFilesize.Text = pitem.FileSize;
            this.txtInfoCaptureDate.Text = pitem.FileCaptureDate;
            this.txtInfoLastModified.Text = pitem.FileDateLastChanged;
            this.txtInfoCamera.Text = pitem.FileCamera;

            this.txtSourcePath.Text = pitem.FileLink;

        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Dragging from any point of the window moves it.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            // Everything from the last backslash on is cut off, so "C:\Pics\a.jpg" opens
            // "C:\Pics"; Process.Start may return null, hence the check.
            Process proc = System.Diagnostics.Process.Start("explorer", this.txtSourcePath.Text.Remove(this.txtSourcePath.Text.LastIndexOf("\\")));
            if (proc != null) { proc.Dispose(); }
        }
    }
}
