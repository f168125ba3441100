using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace AppMonitor3.Tests
{
    /// <summary>
    /// Runs the panel-unit stand-in (stubs/panelunit.py) with the given readings, its line as
    /// COM1 in a folder of its own that the kernel32 stand-in is pointed at, and its TCP side on
    /// a free port of 127.0.0.1.
    /// </summary>
    sealed class Units : IDisposable
    {
        public readonly string Dir = Ui.NewTempDir();
        public readonly int Port;
        readonly Process p;

        public Units(string readings)
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            File.WriteAllText(Path.Combine(Dir, "readings.txt"), readings);
            p = Process.Start("python3", string.Format("\"{0}\" \"{1}\" \"{2}\" {3}",
                Path.Combine(Ui.Repo, "stubs", "panelunit.py"), Path.Combine(Dir, "readings.txt"), Dir, Port));
            Environment.SetEnvironmentVariable("COMM_DEVICE_DIR", Dir);
            Ui.WaitFor(() => File.Exists(Path.Combine(Dir, "COM1")), 5000);
            System.Threading.Thread.Sleep(200);
        }

        public void Dispose()
        {
            if (!p.HasExited) p.Kill();
        }
    }
}
