/*
 * Starts the licence dialog: sets up log4net's basic console logging and the Forms rendering
 * defaults, which must come before any window, then runs LicenseForm until it closes.
 */
using System;
using System.Windows.Forms;
using log4net.Config;
using Welralix.License.Gui;

namespace LicenseManager
{
    internal static class Program
    {
        /// <summary>
        /// Диалог активации лицензии продукта.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            BasicConfigurator.Configure();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new LicenseForm());
        }
    }
}
