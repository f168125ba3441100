/*
 * Checks that the main window starts from its settings. One test opens the window in-process with
 * the shipped settings and reads the unit table, the port box and the gravity box. The other runs
 * the real exe and waits up to 30 s for it to write gravity back into the settings file.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AppMonitor3.Tests
{
    public class StartTests
    {
        [Fact]
        public void WindowShowsTheShippedSettings()
        {
            using (AppMonitor3 f = Ui.Open())
            {
                DataSheet sheet = Ui.Get<DataSheet>(f, "pnData");
                for (int i = 0; i < 8; i++)
                {
                    // With i = 0 this expects "Unit 01"; the fixed "0" prefix fits only the eight
                    // single-digit units.
                    Assert.Equal("Unit 0" + (i + 1), sheet[i].ConnName);
                    Assert.Equal(i + 1, sheet[i].Addr);
                }
                Assert.Contains("COM1", Ui.Get<ComboBox>(f, "cbxCOM").Items.Cast<string>());
                Assert.Equal("COM1", Ui.Get<ComboBox>(f, "cbxCOM").Text);
                Assert.Equal("9.8142", Ui.Get<TextBox>(f, "tbGravity").Text);
                f.Close();
            }
        }

        [Fact]
        public void WithNoComPortsTheSettingsAreStillLoaded()
        {
            // The real exe with an empty registry, and settings that hold a network address and
            // no gravity: Load adds the gravity default only where it reads the settings.
            string home = Ui.NewTempDir();
            // This is the same settings path FreshSettings builds, for an exe named AppMonitor3.
            string conf = Path.Combine(home, "HauchBach", "AppMonitor3.conf");
            Directory.CreateDirectory(Path.GetDirectoryName(conf));
            // Replacing the gravity element with the address element removes gravity from the
            // copy.
            File.Copy(Ui.ConfWith("<GRAVITY>9.8142</GRAVITY>", "<LASTIP>127.0.0.1:2323</LASTIP>"), conf);
            Assert.True(Ui.RunExeUntil(home, Ui.NewTempDir(), () => File.ReadAllText(conf).Contains("<GRAVITY>9.8142</GRAVITY>")));
        }
    }
}
