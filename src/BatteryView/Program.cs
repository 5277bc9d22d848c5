/*
 * Runs Update_Window as the main form with visual styles enabled, then calls Environment.Exit so
 * the process ends as soon as that window closes.
 */
using System;
using System.Windows.Forms;
using BatteryView.ChildWindow;

namespace BatteryView
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            
            Application.Run(new Update_Window());

            Environment.Exit(0);
        }
    }
}
