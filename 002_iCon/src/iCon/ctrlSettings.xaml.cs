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
        public ctrlSettings()
        {
            InitializeComponent();
        }
    }
}
