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

        [Fact]
        public void SumSourceChoiceIsKeptForTheNextStart()
        {
            using (AppMonitor3 f = Ui.Open())
            {
                Ui.Get<ComboBox>(f, "cbxSource").SelectedIndex = 0;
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
