/*
 * Starts the Windows Forms application with visual styles enabled and runs MainForm on a
 * single-threaded apartment thread until it closes.
 */
using System;
using System.Windows.Forms;

namespace CircuitDesigner
{
    static class Program
    {
        /// <summary>
        /// Application main entry point
        /// </summary>
        [System.STAThread()]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
