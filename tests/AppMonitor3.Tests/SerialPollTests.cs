using System.Windows.Forms;
using Xunit;

namespace AppMonitor3.Tests
{
    public class SerialPollTests
    {
        const string Readings = "1 GG +12.500\n1 GN +1.000\n2 GG -4.250\n2 GN +2.000\n";

        public static string Sum(Form f, string panel)
        {
            return Ui.Get<Label>(Ui.Get<Control>(f, panel), "lbShowSum").Text;
        }

        [Fact]
        public void StartShowsTheReadingsAndSumsAndStopHaltsThePoll()
        {
            using (new Units(Readings))
            using (AppMonitor3 f = Ui.Open())
            {
                DataSheet sheet = Ui.Get<DataSheet>(f, "pnData");
                Label count = Ui.Get<Label>(f, "lbCount");
                Ui.Get<Button>(f, "btStart").PerformClick();
                Assert.True(Ui.WaitFor(() => sheet[0].Value1 == 12.5 && sheet[1].Value1 == -4.25 && Sum(f, "sumPanel1") == "+8.250", 20000));
                Assert.True(Ui.WaitFor(() => int.Parse(count.Text) >= 4));

                Ui.Get<Button>(f, "btStop").PerformClick();
                Ui.Pump(500);
                string stopped = count.Text;
                Ui.Pump(1000);
                Assert.Equal(stopped, count.Text);

                Ui.Get<Button>(f, "btStart").PerformClick();
                Assert.True(Ui.WaitFor(() => int.Parse(count.Text) >= 2 && count.Text != "0"));
                f.Close();
            }
        }

        [Fact]
        public void MissingPortShowsCantOpen()
        {
            using (AppMonitor3 f = Ui.Open())
            {
                System.Environment.SetEnvironmentVariable("COMM_DEVICE_DIR", Ui.NewTempDir());
                Assert.Equal("Can't Open \"COM1\" -", Ui.MessageOf(Ui.Get<Button>(f, "btStart").PerformClick));
                f.Close();
            }
        }
    }
}
