/*
 * Runs the AppMonitor3 window on an STA thread until it closes.
 */
using System;
using System.Windows.Forms;

namespace AppMonitor3
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new AppMonitor3());
        }
    }
}
