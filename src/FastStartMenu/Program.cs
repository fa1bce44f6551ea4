using System;
using System.Windows.Forms;

namespace FastStartMenu
{
    /// <summary>
    /// Start of StartMenuSearch
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Check the licence, then run the search window in the notification area
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Must run before any window is created.
            Application.SetCompatibleTextRenderingDefault(false);
            ApplicationData.ApplicationName = "StartMenuSearch";
            // Both checks run before SearchForm exists, so the hotkey and notification icon are
            // set up only when they pass.
            if (!SingleInstanceManager.Start())
                return;
            // Activation is asked for only once expired; a refused or cancelled request ends the
            // program.
            if (ApplicationData.HasExpired && !ApplicationData.RequestActivationCode(null))
                return;
            Application.Run(new SearchForm());
        }
    }
}
