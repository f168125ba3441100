/*
 * Checks how Configuration builds and saves its XML settings file. It covers copying the conf
 * found beside the executable into the application-data folder, creating an empty root when no
 * conf exists, and CheckConf adding missing children with their defaults while keeping values
 * already present.
 */
using System.IO;
using System.Xml;
using Xunit;

namespace AppMonitor3.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void ExeCopiesTheConfBesideItIntoAppData()
        {
            string home = Ui.NewTempDir();
            string conf = Path.Combine(home, "HauchBach", "AppMonitor3.conf");
            // Load saves the copy once it has added COMPORT to it.
            Assert.True(Ui.RunExeUntil(home, null, () => File.Exists(conf) && File.ReadAllText(conf).Contains("<COMPORT>COM1</COMPORT>")
                && File.ReadAllText(conf).Contains("<NAME>Unit 08</NAME>")));
        }

        [Fact]
        public void EmptyRootIsMadeWhenNoConfExists()
        {
            string conf = Ui.FreshSettings(null);
            XmlNode root = Configuration.RootNode;
            Assert.False(root.HasChildNodes);
            XmlDocument saved = new XmlDocument();
            saved.Load(conf);
            Assert.Equal(root.Name, saved.DocumentElement.Name);
            // The root element takes its name from the conf file's name without its extension, so
            // a file X.conf yields root X.
            Assert.Equal(Path.GetFileNameWithoutExtension(conf), root.Name);
        }

        [Fact]
        public void CheckConfAddsAMissingChildWithItsDefaultAndSavesIt()
        {
            string conf = Ui.FreshSettings(Ui.ShippedConf);
            // GRAVITY already exists, so its stored 9.8142 wins over the default 1.0. COMBAUD is
            // missing, so it is created with 115200, and the reload below shows both were saved.
            Assert.Equal("9.8142", Configuration.CheckConf("GRAVITY", "1.0").InnerText);
            Assert.Equal("115200", Configuration.CheckConf("COMBAUD", "115200").InnerText);
            XmlDocument saved = new XmlDocument();
            saved.Load(conf);
            Assert.Equal("115200", saved.DocumentElement["COMBAUD"].InnerText);
            Assert.Equal("9.8142", saved.DocumentElement["GRAVITY"].InnerText);
        }
    }
}
