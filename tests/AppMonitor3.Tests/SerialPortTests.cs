/*
 * Exercises APISerialPort.SerialPort directly against the panel units. It covers opening, writing
 * and reopening, the release of the handle after a failed setup, writes with an offset or a line
 * ending, line settings taking effect while open, a rename refused while open, and cloning. Each
 * test gets its own Units and port, and Dispose closes the port before the units are disposed.
 * Replies arrive through ReceivedEvent and are collected under a lock, since the event may fire on
 * another thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using APISerialPort;
using Xunit;

namespace AppMonitor3.Tests
{
    /// <summary>
    /// APISerialPort's calls through the kernel32 stand-in, against the panel-unit stand-in,
    /// which answers "OP1\r" with "OK\r".
    /// </summary>
    public class SerialPortTests : IDisposable
    {
        readonly Units units = new Units("1 GG +12.500\n");
        readonly SerialPort port = new SerialPort("COM1", 115200);
        readonly StringBuilder received = new StringBuilder();

        public SerialPortTests()
        {
            port.ReceivedEvent += (s, data, e) => { lock (received) received.Append(Encoding.ASCII.GetString(data)); };
        }

        public void Dispose()
        {
            port.Close();
            units.Dispose();
        }

        bool Answered()
        {
            // Waits up to 3 s for an OK reply, then clears the buffer either way, so the next
            // check sees only new replies.
            bool ok = Ui.WaitFor(() => { lock (received) return received.ToString().Contains("OK\r"); }, 3000);
            lock (received) received.Clear();
            return ok;
        }

        string Stty()
        {
            // stty -a -F prints the terminal settings of the COM1 device file under units.Dir,
            // which lets line settings be checked from outside the port.
            ProcessStartInfo psi = new ProcessStartInfo("stty", "-a -F " + Path.Combine(units.Dir, "COM1"));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (Process p = Process.Start(psi)) return p.StandardOutput.ReadToEnd();
        }

        [Fact]
        public void OpenWriteCloseAndReopen()
        {
            Assert.True(port.Open());
            Assert.True(port.IsOpen);
            // Write returns the number of bytes sent: four, for OP1 and its carriage return.
            Assert.Equal(4, port.Write("OP1\r"));
            Assert.True(Answered());
            Assert.True(port.Close());
            Assert.False(port.IsOpen);

            Assert.True(port.Open());
            Assert.Equal(4, port.Write(Encoding.ASCII.GetBytes("OP1\r")));
            Assert.True(Answered());
        }

        [DllImport("libc")]
        static extern int readlink(string path, byte[] buf, int size);

        /// <summary>
        /// Returns the target of a symbolic link. readlink's returned byte count is used as the
        /// length, because readlink adds no terminating zero.
        /// </summary>
        static string Link(string path)
        {
            byte[] buf = new byte[256];
            return Encoding.ASCII.GetString(buf, 0, readlink(path, buf, buf.Length));
        }

        /// <summary>
        /// How many handles this process holds on the stand-in's line.
        /// </summary>
        int Held()
        {
            string line = Link(Path.Combine(units.Dir, "COM1"));
            // Each entry under /proc/self/fd is a link to what that descriptor holds. Counting the
            // entries that resolve to COM1's target therefore counts this process's handles on
            // that line.
            return Directory.GetFiles("/proc/self/fd").Count(fd => Link(fd) == line);
        }

        [Fact]
        public void DisposeAfterAFailedSetupReleasesThePort()
        {
            // Open with baud 12345 throws after the handle was already made, as Held returning 1
            // shows, and only Dispose releases that handle.
            SerialPort bad = new SerialPort("COM1", 12345);
            Assert.Throws<CommPortException>(() => bad.Open());
            Assert.Equal(1, Held());
            bad.Dispose();
            Assert.Equal(0, Held());
        }

        [Fact]
        public void OpenOnAMissingPortThrows()
        {
            Assert.ThrowsAny<Exception>(() => new SerialPort("COM9").Open());
        }

        [Fact]
        public void WriteWithOffsetClampsTheCountToTheBytesLeft()
        {
            port.Open();
            // Offset 2 leaves four bytes, so the requested 10 is cut to 4, and only OP1 with its
            // carriage return goes out.
            Assert.Equal(4, port.Write(Encoding.ASCII.GetBytes("xxOP1\r"), 2, 10));
            Assert.True(Answered());
        }

        [Fact]
        public void WriteLineEndsWithNewLine()
        {
            // NewLine is set to a carriage return so the ending WriteLine adds completes the
            // command. WriteLine then returns the three text bytes plus that one.
            port.NewLine = "\r";
            port.Open();
            Assert.Equal(4, port.WriteLine("OP1"));
            Assert.True(Answered());
        }

        [Fact]
        public void LineSettingsApplyAtOnceWhileOpen()
        {
            port.Open();
            // Changing these while the port is open must reach the device at once, which stty then
            // reports.
            port.BaudRate = 9600;
            port.StopBits = StopBits.two;
            // A pty keeps speed and stop bits; it forces 8 data bits and no parity.
            string line = Stty();
            Assert.Contains("speed 9600 baud", line);
            Assert.Contains(" cstopb ", line);
        }

        [Fact]
        public void PortNameIsRefusedWhileOpen()
        {
            port.Open();
            // Renaming is refused while the port is open and allowed once it is closed.
            Assert.Throws<CommPortException>(() => port.PortName = "COM2");
            port.Close();
            port.PortName = "COM2";
            Assert.Equal("COM2", port.PortName);
        }

        [Fact]
        public void CloneIsClosedWithTheSameSettings()
        {
            port.BaudRate = 9600;
            port.Parity = Parity.odd;
            port.DtrEnable = true;
            port.Open();
            // The clone copies the settings of an open port but not its open state.
            SerialPort copy = (SerialPort)port.Clone();
            Assert.False(copy.IsOpen);
            Assert.Equal("COM1", copy.PortName);
            Assert.Equal(9600, copy.BaudRate);
            Assert.Equal(Parity.odd, copy.Parity);
            Assert.True(copy.DtrEnable);
        }
    }
}
