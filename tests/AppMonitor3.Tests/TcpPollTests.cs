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
                string address = "127.0.0.1:" + units.Port;
                Ui.Get<ComboBox>(f, "cbxCOM").Text = address;
                Ui.Get<Button>(f, "btStart").PerformClick();
                Assert.True(Ui.WaitFor(() => sheet[0].Value1 == 12.5 && sheet[1].Value1 == -4.25 && SerialPollTests.Sum(f, "sumPanel1") == "+8.250", 20000));
                Assert.Equal(address, Configuration.RootNode["LASTIP"].InnerText);

                Ui.Get<Button>(f, "btStop").PerformClick();
                Ui.Get<Button>(f, "btStart").PerformClick();
                Assert.True(Ui.WaitFor(() => count.Text != "0"));
                f.Close();
            }
        }

        [Fact]
        public void ChoosingTheStoredAddressDisablesBaud()
        {
            using (AppMonitor3 f = Ui.Open(Ui.ConfWith("<GRAVITY>", "<LASTIP>127.0.0.1:2323</LASTIP><GRAVITY>")))
            {
                ComboBox port = Ui.Get<ComboBox>(f, "cbxCOM");
                ComboBox baud = Ui.Get<ComboBox>(f, "cbxBaud");
                Assert.Equal("127.0.0.1:2323", port.Items[port.Items.Count - 1]);
                port.SelectedIndex = port.Items.Count - 1;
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
            using (Units units = new Units("")) closed = units.Port;
            using (AppMonitor3 f = Ui.Open())
            {
                Ui.Get<ComboBox>(f, "cbxCOM").Text = "127.0.0.1:" + closed;
                Assert.Equal("Can't Open \"127.0.0.1:" + closed + "\" -", Ui.MessageOf(Ui.Get<Button>(f, "btStart").PerformClick));
                f.Close();
            }
        }
    }
}
