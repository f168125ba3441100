/*
 * Checks that edits made in the window reach both the controls and the saved conf. The edits
 * covered are a panel's name and address through the edit dialog, selector choices, a sum panel's
 * headline, decimals and source, and the typed gravity. Saved reloads the conf from disk, so each
 * assertion sees what was written rather than the tree in memory. Some tests close the window and
 * reopen it on Ui.Conf to show that a setting survives a restart.
 */
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace AppMonitor3.Tests
{
    public class SettingsTests
    {
        static XmlElement Saved()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Ui.Conf);
            return doc.DocumentElement;
        }

        static void Click(LinkLabel link)
        {
            // OnLinkClicked is protected, so reflection raises the click the way a user's click
            // would, which opens the panel's edit dialog.
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
        }

        [Fact]
        public void EditPanelOkKeepsNameAndAddress()
        {
            using (AppMonitor3 f = Ui.Open())
            {
                DataPanel panel = Ui.Get<DataSheet>(f, "pnData")[0];
                // The dialog handler is registered before the click, since the dialog appears
                // during the click.
                Ui.OnDialog(dlg =>
                {
                    Assert.Equal("Unit 01", Ui.Get<TextBox>(dlg, "tbName").Text);
                    Assert.Equal(1, Ui.Get<NumericUpDown>(dlg, "nudAddress").Value);
                    Ui.Get<TextBox>(dlg, "tbName").Text = "Scale A";
                    Ui.Get<NumericUpDown>(dlg, "nudAddress").Value = 5;
                    Ui.Get<Button>(dlg, "btOK").PerformClick();
                });
                Click(Ui.Get<LinkLabel>(panel, "linkLabel1"));
                Assert.Equal("Scale A", panel.ConnName);
                // The address is shown as two digits, so 5 becomes 05 in both the link label and
                // the saved AD.
                Assert.Equal("05", Ui.Get<LinkLabel>(panel, "linkLabel2").Text);
                XmlElement saved = Saved()["PANELS"]["PANEL"];
                Assert.Equal("Scale A", saved["NAME"].InnerText);
                Assert.Equal("05", saved["AD"].InnerText);
                f.Close();
            }
        }

        [Fact]
        public void EditPanelClosedWithoutOkChangesNothing()
        {
            using (AppMonitor3 f = Ui.Open())
            {
                DataPanel panel = Ui.Get<DataSheet>(f, "pnData")[1];
                Ui.OnDialog(dlg =>
                {
                    Ui.Get<TextBox>(dlg, "tbName").Text = "Scale B";
                    // Closing without OK must leave both the panel's name and its Setup node as
                    // they were.
                    dlg.Close();
                });
                Click(Ui.Get<LinkLabel>(panel, "linkLabel2"));
                Assert.Equal("Unit 02", panel.ConnName);
                Assert.Equal("Unit 02", panel.Setup["NAME"].InnerText);
                f.Close();
            }
        }

        [Fact]
        public void ChosenSelectorsTickActiveAndAreKeptForTheNextStart()
        {
            using (AppMonitor3 f = Ui.Open())
            {
                DataPanel panel = Ui.Get<DataSheet>(f, "pnData")[2];
                // Scan is cleared first, so the later assertion shows that choosing selectors
                // turns it back on.
                panel.Scan = false;
                Ui.Get<ComboBox>(panel, "cbxSel1").SelectedItem = "GA";
                Ui.Get<ComboBox>(panel, "cbxSel2").SelectedItem = "GD";
                Assert.True(panel.Scan);
                f.Close();
            }
            // Reopening on the saved conf shows that the selectors were written to disk, not only
            // held by the open window.
            using (AppMonitor3 f = Ui.Open(Ui.Conf))
            {
                DataPanel panel = Ui.Get<DataSheet>(f, "pnData")[2];
                Assert.Equal("GA", panel.Selector1);
                Assert.Equal("GD", panel.Selector2);
                f.Close();
            }
        }

        [Fact]
        public void SumsFollowTheirSettingsAndLeaveOutInactivePanels()
        {
            string conf = Ui.ConfWith("<HEAD>Sum</HEAD>\n    <DP>3</DP>", "<HEAD>Total</HEAD>\n    <DP>0</DP>", "<SRC>1</SRC>", "<SRC>0</SRC>");
            using (new Units("1 GG +40.400\n1 GN +1.500\n2 GG +2.200\n2 GN +2.000\n"))
            using (AppMonitor3 f = Ui.Open(conf))
            {
                Assert.Equal("Total", Ui.Get<TextBox>(Ui.Get<Control>(f, "sumPanel1"), "tbxSetup1").Text);
                DataSheet sheet = Ui.Get<DataSheet>(f, "pnData");
                Ui.Get<Button>(f, "btStart").PerformClick();
                // sumPanel1 adds the GG readings, 40.4 + 2.2 = 42.6, shown with no decimals as
                // +00043. sumPanel2, with its source changed, adds the GN readings: 1.5 + 2.0 =
                // 3.5.
                Assert.True(Ui.WaitFor(() => SerialPollTests.Sum(f, "sumPanel1") == "+00043" && SerialPollTests.Sum(f, "sumPanel2") == "+3.500", 20000));

                sheet[1].Scan = false;
                sheet[1].Value1 = 99;
                // With panel 2 no longer scanning, its readings are left out of both sums: 40.4
                // alone gives +00040 and 1.5 gives +1.500, and the 99 put into its Value1 is
                // ignored.
                Assert.True(Ui.WaitFor(() => SerialPollTests.Sum(f, "sumPanel1") == "+00040" && SerialPollTests.Sum(f, "sumPanel2") == "+1.500"));
                Ui.Pump(1500);
                // Value1 still being 99 after 1.5 s shows the poll no longer writes to a panel
                // that is not scanning.
                Assert.Equal(99, sheet[1].Value1);
                f.Close();
            }
        }

        [Fact]
        public void EditedHeadlineIsSavedAndDpSetsTheDecimals()
        {
            using (AppMonitor3 f = Ui.Open())
            {
                Control sum = Ui.Get<Control>(f, "sumPanel1");
                Ui.Get<TextBox>(sum, "tbxSetup1").Text = "Load";
                // Typing the headline saves it at once, before the window closes.
                Assert.Equal("Load", Saved()["SUMPANEL1"]["HEAD"].InnerText);
                // Index 1 of cbxDP gives one decimal, so -2.34 shows as -2.3.
                Ui.Get<ComboBox>(sum, "cbxDP").SelectedIndex = 1;
                ((SumPanel)sum).SetValue(-2.34);
                Assert.Equal("-2.3", Ui.Get<Label>(sum, "lbShowSum").Text);
                f.Close();
            }
        }

        [Fact]
        public void TypedGravityIsSavedAndUsedUntilTextDoesNotParse()
        {
            using (new Units("1 GG +1.000\n"))
            using (AppMonitor3 f = Ui.Open())
            {
                TextBox gravity = Ui.Get<TextBox>(f, "tbGravity");
                gravity.Text = "10";
                // Gravity is saved as soon as its text parses. The later, unparsable 10x is not
                // used, so the force sum keeps 10: 1.0 × 10 gives +10.000.
                Assert.Equal("10", Saved()["GRAVITY"].InnerText);
                gravity.Text = "10x";
                Ui.Get<Button>(f, "btStart").PerformClick();
                Assert.True(Ui.WaitFor(() => SerialPollTests.Sum(f, "sumPanel2") == "+10.000", 20000));
                f.Close();
            }
        }

        [Fact]
        public void SumSourceChoiceIsKeptForTheNextStart()
        {
            using (AppMonitor3 f = Ui.Open())
            {
                Ui.Get<ComboBox>(f, "cbxSource").SelectedIndex = 0;
                // Index 0 of cbxSource is saved as SRC 0, which the next start shows as Normal
                // mode.
                Assert.Equal("0", Saved()["SUMPANEL2"]["DATA"]["SRC"].InnerText);
                f.Close();
            }
            using (AppMonitor3 f = Ui.Open(Ui.Conf))
            {
                Assert.Equal("Normal", Ui.Get<SumPanelGravity>(f, "sumPanel2").Mode);
                f.Close();
            }
        }
    }
}
