// Stand-in for Ralbevel.Util.ExceptionReporter, the maker's exception reporter (an outside
// library that no registry serves). Its constructor shows the exception it is given (type,
// message and stack trace, "unknown error" for null) to the user in a message box.
using System;
using System.Windows.Forms;

namespace Ralbevel.Util.ExceptionReporter
{
    public class EMExceptionReporter
    {
        public EMExceptionReporter(Exception ex)
        {
            // ToString gives the type, the message, any inner exceptions and the stack trace.
            string sReport = (ex != null) ? ex.ToString() : "unknown error";
            MessageBox.Show(sReport, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
