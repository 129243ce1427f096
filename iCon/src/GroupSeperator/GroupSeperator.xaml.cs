/*
 * A WPF user control whose constructor loads its XAML layout; it holds a settable portal name
 * string in a private field and does nothing else with it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace GroupSeperator
{
    public partial class GSUserControl : UserControl
    {
        public string PortalName
        {
            get
            {
                return portalname;
            }

            set
            {
                portalname = value;
            }
        }

        private string portalname; 

        public GSUserControl()
        {
            // Required to initialize variables
            InitializeComponent();


        }
       
    }
}
