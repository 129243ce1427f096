/*
 * Custom entry point that hooks an AppDomain-wide handler for unhandled exceptions, then builds
 * and runs the WPF application. Any exception escaping Run is passed to EMExceptionReporter as
 * well.
 */
using System;
using System.Windows;

using Ralbevel.Util.ExceptionReporter;

namespace iCon
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>

    public partial class App : Application
    {
        /// <summary>
        /// WPF requires its UI thread to run in a single-threaded apartment, so Main must carry
        /// this attribute.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // catch an unhandled exceptions
            AppDomain.CurrentDomain.UnhandledException +=new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            // An exception left unhandled on the UI thread propagates out of Run and is caught
            // here, so it never reaches the AppDomain handler.
            try
            {
                App app = new App();
                app.InitializeComponent();
                app.Run();
            }
            catch (Exception e)
            {
                new EMExceptionReporter(e);
            }
        }

        // Report any unhandled exceptions
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object; a thrown value that is not an Exception arrives
            // here as null.
            new EMExceptionReporter(e.ExceptionObject as Exception);
        }
    }
}
