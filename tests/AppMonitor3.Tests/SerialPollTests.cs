/*
 * Drives the monitor window through the serial path against Units, which answer from the reply
 * script they are given. It checks that readings reach the data sheet and the sums, and that Stop
 * freezes the counter while Start resumes it. It also checks that the poll halts when no panel
 * scans, that a unit answering at a panel with no selectors is dropped while polling continues,
 * and that an integer reply to the first selector still lets the second be read.
 */
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace AppMonitor3.Tests
{
    public class SerialPollTests
    {
        /// <summary>
        /// Each line holds a unit address, a selector and that unit's reply. Unit 1 gives GG 12.5
        /// and GN 1, and unit 2 gives GG -4.25 and GN 2.
        /// </summary>
        const string Readings = "1 GG +12.500\n1 GN +1.000\n2 GG -4.250\n2 GN +2.000\n";

        /// <summary>
        /// Reads the total shown in a sum panel's lbShowSum label.
        /// </summary>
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
                // sumPanel1 adds the Value1 readings: 12.5 + (-4.25) = 8.25, shown with a sign and
                // three decimals as +8.250.
                Assert.True(Ui.WaitFor(() => sheet[0].Value1 == 12.5 && sheet[1].Value1 == -4.25 && Sum(f, "sumPanel1") == "+8.250", 20000));
                Assert.True(Ui.WaitFor(() => int.Parse(count.Text) >= 4));

                Ui.Get<Button>(f, "btStop").PerformClick();
                // Pumping first lets a poll step already in progress finish before the count is
                // sampled. An unchanged count one second later shows the timer stopped.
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
                // Pointing the device directory at an empty folder leaves COM1 absent when Start
                // tries to open it, so the failed open is reported as a message.
                System.Environment.SetEnvironmentVariable("COMM_DEVICE_DIR", Ui.NewTempDir());
                Assert.Equal("Can't Open \"COM1\" -", Ui.MessageOf(Ui.Get<Button>(f, "btStart").PerformClick));
                f.Close();
            }
        }

        [Fact]
        public void NoPanelLeftScanningStopsThePoll()
        {
            using (new Units(""))
            using (AppMonitor3 f = Ui.Open())
            {
                foreach (DataPanel dp in Ui.Get<DataSheet>(f, "pnData")) dp.Scan = false;
                Ui.Get<Button>(f, "btStart").PerformClick();
                // Showtimer is private, so reflection reads its Enabled state to see the poll stop
                // on its own.
                Timer poll = (Timer)typeof(AppMonitor3).GetField("Showtimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                Assert.True(Ui.WaitFor(() => !poll.Enabled, 3000));
                f.Close();
            }
        }

        [Fact]
        public void UnitAnsweringAtAPanelWithNoSelectorsIsDroppedAndThePollGoesOn()
        {
            using (new Units(Readings + "3 GG +1.250\n"))
            using (AppMonitor3 f = Ui.Open())
            {
                DataSheet sheet = Ui.Get<DataSheet>(f, "pnData");
                Label count = Ui.Get<Label>(f, "lbCount");
                Ui.Get<Button>(f, "btStart").PerformClick();
                // Once both panels stop scanning, the count must still climb by at least four,
                // showing the poll outlived the dropped unit.
                Assert.True(Ui.WaitFor(() => !sheet[2].Scan && !sheet[7].Scan, 20000));
                int seen = int.Parse(count.Text);
                Assert.True(Ui.WaitFor(() => int.Parse(count.Text) >= seen + 4), count.Text);
                f.Close();
            }
        }

        [Fact]
        public void IntegerReplyToTheFirstSelectorGoesOnToTheSecond()
        {
            // The conf's first selector is switched from GG to GS. Its reply ":17" is an integer
            // that lands in Value1 before GN's 2.0 fills Value2.
            using (new Units("1 GS :17\n1 GN +2.000\n"))
            using (AppMonitor3 f = Ui.Open(Ui.ConfWith("<SRC1>GG</SRC1>", "<SRC1>GS</SRC1>")))
            {
                DataSheet sheet = Ui.Get<DataSheet>(f, "pnData");
                Ui.Get<Button>(f, "btStart").PerformClick();
                Assert.True(Ui.WaitFor(() => sheet[0].Value1 == 17 && sheet[0].Value2 == 2.0));
                f.Close();
            }
        }

        [Fact]
        public void ForceSumUsesTheStoredGravity()
        {
            using (new Units(Readings))
            using (AppMonitor3 f = Ui.Open())
            {
                Ui.Get<Button>(f, "btStart").PerformClick();
                // (12.5 - 4.25) x 9.8142
                Assert.True(Ui.WaitFor(() => Sum(f, "sumPanel2") == "+80.967", 20000), Sum(f, "sumPanel2"));
                f.Close();
            }
        }
    }
}
