/*
 * Checks polling over TCP when the port box holds an address instead of a COM name, and checks
 * SerialTCP on its own. The window tests cover storing the address as LASTIP, each panel keeping
 * its own tries against a scripted listener, baud being disabled for a stored address, and a
 * refused connection. The SerialTCP tests check that Close interrupts a waiting reader within 250
 * ms. They also check that when the other side closes, no received event is raised and writes fail
 * with -1.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace AppMonitor3.Tests
{
    public class TcpPollTests
    {
        [Fact]
        public void StartOnAnAddressPollsOverTcpAndSavesIt()
        {
            using (Units units = new Units("1 GG +12.500\n1 GN +1.000\n2 GG -4.250\n2 GN +2.000\n"))
            using (AppMonitor3 f = Ui.Open())
            {
                DataSheet sheet = Ui.Get<DataSheet>(f, "pnData");
                Label count = Ui.Get<Label>(f, "lbCount");
                // units.Port is the TCP port the units listen on, so the same readings are reached
                // by address.
                string address = "127.0.0.1:" + units.Port;
                Ui.Get<ComboBox>(f, "cbxCOM").Text = address;
                Ui.Get<Button>(f, "btStart").PerformClick();
                Assert.True(Ui.WaitFor(() => sheet[0].Value1 == 12.5 && sheet[1].Value1 == -4.25 && SerialPollTests.Sum(f, "sumPanel1") == "+8.250", 20000));
                // The address in use is stored as LASTIP once the poll runs.
                Assert.Equal(address, Configuration.RootNode["LASTIP"].InnerText);

                Ui.Get<Button>(f, "btStop").PerformClick();
                Ui.Get<Button>(f, "btStart").PerformClick();
                // A stop and restart must reconnect over TCP and resume counting.
                Assert.True(Ui.WaitFor(() => count.Text != "0"));
                f.Close();
            }
        }

        /// <summary>
        /// Units scripted here: unit 1 opens but never answers its first selector, and unit 2
        /// answers only its second "OP2", then "GG" with -4.25.
        /// </summary>
        static void ScriptedUnits(TcpListener l)
        {
            try
            {
                using (Socket c = l.AcceptSocket())
                using (NetworkStream ns = new NetworkStream(c))
                {
                    StringBuilder cmd = new StringBuilder();
                    // op2 counts OP2 commands, so unit 2 ignores its first OP2 and answers from
                    // the second on.
                    int b, op2 = 0;
                    while ((b = ns.ReadByte()) >= 0)
                    {
                        // Bytes are gathered until a carriage return ends a command.
                        if (b != '\r') { cmd.Append((char)b); continue; }
                        string text = cmd.ToString();
                        cmd.Clear();
                        // GG gets no reply until a second OP2 has arrived, so unit 1 times out on
                        // its first selector. Unit 2 then answers GG with -4.25.
                        string reply = (text == "OP1" || (text == "OP2" && ++op2 > 1)) ? "OK"
                            : (text == "GG" && op2 > 1) ? "GG-4.250" : null;
                        if (reply != null) c.Send(Encoding.ASCII.GetBytes(reply + "\r"));
                    }
                }
            }
            catch
            {
                // The window closing the link ends the script.
            }
        }

        [Fact]
        public void TriesUsedOnOnePanelLeaveTheNextItsOwn()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Thread units = new Thread(() => ScriptedUnits(l));
            units.IsBackground = true;
            units.Start();
            using (AppMonitor3 f = Ui.Open())
            {
                DataSheet sheet = Ui.Get<DataSheet>(f, "pnData");
                Ui.Get<ComboBox>(f, "cbxCOM").Text = "127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port;
                Ui.Get<Button>(f, "btStart").PerformClick();
                // sheet[1] can only receive -4.25 after a second OP2, which happens only if unit
                // 1's failed reads did not use up the tries that belong to unit 2. Unit 1 itself
                // is dropped from scanning.
                Assert.True(Ui.WaitFor(() => sheet[1].Value1 == -4.25, 20000));
                Assert.False(sheet[0].Scan);
                f.Close();
            }
            l.Stop();
        }

        [Fact]
        public void CloseWakesAWaitingReaderAndLeavesTheLinkClosed()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            SerialTCP link = new SerialTCP("127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port);
            Assert.True(link.Open());
            using (Socket silent = l.AcceptSocket())
            {
                // The pause lets the reader start waiting on the silent socket before Close is
                // timed.
                Thread.Sleep(200);
                Stopwatch sw = Stopwatch.StartNew();
                Assert.True(link.Close());
                // Close must return within 250 ms, so it cannot be waiting out a read on the
                // silent socket.
                Assert.True(sw.ElapsedMilliseconds < 250, sw.ElapsedMilliseconds + " ms");
                Assert.False(link.IsOpen);
            }
            l.Stop();
        }

        [Fact]
        public void OtherSideClosingEndsTheReaderAndWritesFail()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            SerialTCP link = new SerialTCP("127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port);
            int events = 0;
            link.ReceivedEvent += (sender, data, e) => Interlocked.Increment(ref events);
            Assert.True(link.Open());
            // The listener accepts the connection and closes it at once, so the reader sees the
            // end of the stream.
            l.AcceptSocket().Close();
            Thread.Sleep(300);
            // The end of the stream raises no received event, and a later write reports -1 instead
            // of throwing.
            Assert.Equal(0, events);
            Assert.Equal(-1, link.Write("OP1\r"));
            link.Close();
            l.Stop();
        }

        [Fact]
        public void ChoosingTheStoredAddressDisablesBaud()
        {
            // Placing a LASTIP element before GRAVITY makes the stored address appear as the last
            // port choice.
            using (AppMonitor3 f = Ui.Open(Ui.ConfWith("<GRAVITY>", "<LASTIP>127.0.0.1:2323</LASTIP><GRAVITY>")))
            {
                ComboBox port = Ui.Get<ComboBox>(f, "cbxCOM");
                ComboBox baud = Ui.Get<ComboBox>(f, "cbxBaud");
                Assert.Equal("127.0.0.1:2323", port.Items[port.Items.Count - 1]);
                port.SelectedIndex = port.Items.Count - 1;
                // Picking the address disables the baud box and blanks it. Going back to index 0
                // enables it again with 115200.
                Assert.False(baud.Enabled);
                Assert.Equal("", baud.Text);
                port.SelectedIndex = 0;
                Assert.True(baud.Enabled);
                Assert.Equal("115200", baud.Text);
                f.Close();
            }
        }

        [Fact]
        public void RefusedConnectionShowsCantOpen()
        {
            int closed;
            // Disposing Units frees a port that had been listening, so connecting to it afterwards
            // is refused.
            using (Units units = new Units("")) closed = units.Port;
            using (AppMonitor3 f = Ui.Open())
            {
                Ui.Get<ComboBox>(f, "cbxCOM").Text = "127.0.0.1:" + closed;
                // The message quotes the address exactly as it was typed.
                Assert.Equal("Can't Open \"127.0.0.1:" + closed + "\" -", Ui.MessageOf(Ui.Get<Button>(f, "btStart").PerformClick));
                f.Close();
            }
        }
    }
}
