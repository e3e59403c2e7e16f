/*
 * Starts the editor: one main window, closed when the user closes it.
 */
using System;
using System.Windows.Forms;

namespace TankLevelEditor
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
