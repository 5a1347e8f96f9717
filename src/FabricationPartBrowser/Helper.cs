using System.Windows;

namespace FabricationPartBrowser
{
    /// <summary>
    /// Debug helpers.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Show a debug warning message.
        /// </summary>
        /// <param name="reason">The reason of the warning</param>
        /// <param name="post">Whether to show the warning</param>
        public static void debugWarning(string reason, bool post = true)
        {
            // When post is false nothing is shown. The message box is modal and blocks until it is
            // dismissed.
            if (post)
            {
                string message = "[Internal Debugger] Debug warning for external event handler manager: ";
                message += reason;
                MessageBox.Show(message);
            }
        }
    }
}
