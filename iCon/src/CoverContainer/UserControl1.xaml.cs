/*
 * Hosts a XAML-defined user control that carries two string properties, FileLink and EmbeddedLink.
 * Their setters only store the value in a backing field, with no validation or change
 * notification, so setting either one does not alter what the control shows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Drawing.Imaging;


namespace CoverContainer
{
    /// <summary>
    /// Interaction logic for UserControl1.xaml
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        public UserControl1()
        {
            // Builds the element tree from the XAML; named elements are null until this has run.
            InitializeComponent();
        }

        #region datafields
        private string filelink;
        public string FileLink
        {
            get
            {
                return this.filelink;
            }
            set
            {
                filelink = value;
            }
        }


        private string embeddedLink;
        public string EmbeddedLink
        {
            get
            {
                return this.embeddedLink;
            }
            set
            {
                embeddedLink = value;
            }
        }
        #endregion
    }
}
