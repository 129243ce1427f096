/*
 * Shows a splash window whose image is loaded from an application resource.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;


namespace iCon
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class splashScreen : Window
    {
        public splashScreen()
        {
            InitializeComponent();

            // The pack URI points at an image built into the application.
            this.imgSplash.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Splash/splash_iStudio7.png"));
        }
    }
}
