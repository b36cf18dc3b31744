/*
 * Program entry point: it runs MainForm in a message loop on a single-threaded-apartment thread,
 * which Windows Forms requires.
 */
using System;
using System.Windows.Forms;

namespace RobocopyGUI
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
