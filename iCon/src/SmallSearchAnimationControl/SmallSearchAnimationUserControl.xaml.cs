/*
 * Code-behind for a WPF user control whose content is defined entirely in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SmallSearchAnimationControl
{
	public partial class SmallSearchAnimationUserControl : UserControl
	{
		public SmallSearchAnimationUserControl()
		{
			this.InitializeComponent();
		}
	}
}
