/*
 * A thumbnail control that holds three link strings set by its owner and, when the left mouse
 * button is released over its play border, starts playback through the media search control of the
 * application's main window.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using iCon;

namespace ThumbContainer
{
	public partial class UserControl1 : System.Windows.Controls.UserControl
	{
        private string filelink;
        private string embeddedLink;
        private string flashPortal;

         public UserControl1()
		{
			InitializeComponent();
 		}

        public string FileLink
        {
            get { return filelink; }
            set { filelink = value; }
        }

        public string EmbeddedLink
        {
            get { return embeddedLink; }
            set { embeddedLink = value; }
        }

        public string FlashPortal
        {
            get { return flashPortal; }
            set { flashPortal = value; }
        }

        #region Play
        /// <summary>
        /// The preview event tunnels down from the root, so it runs before any child of the border
        /// sees the release, and playback starts even if a child handles the click.
        /// </summary>
        private void borderPlayBtn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Window1 mainWindow = System.Windows.Application.Current.MainWindow as Window1;
            mainWindow.ucMediaSearch.PlayerPlay();
        }
        #endregion Play
    }
}
