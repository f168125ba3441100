/*
 * Loads one XML settings document per executable on first access and keeps it in a static cache.
 * RootNode finds the file, copying or creating it when needed. CheckConf returns a named child
 * element and creates and saves it when absent. Save writes the whole document back, and does
 * nothing until RootNode has run, because Doc and the path lc are set only there.
 */
using System;
using System.Windows.Forms;
using System.IO;

using APISerialPort;
using System.Xml;
using System.Text;

namespace AppMonitor3
{
    public static class Configuration
    {
        /// <summary>
        /// Null until RootNode first runs; once set, the document is never loaded again.
        /// </summary>
        static XmlDocument Doc = null;
        static FileInfo lc;
        /// <summary>
        /// pointer auf root-Element
        /// </summary>
        public static XmlNode RootNode
        {
            get 
            {
                string fqa = Application.ExecutablePath;
                string[] sa = fqa.Split('\\', Path.DirectorySeparatorChar);
                String exeFile = sa[sa.Length - 1];
                // The name is cut at its first dot: "Tool.exe" gives "Tool", but "My.App.exe"
                // gives only "My".
                sa = exeFile.Split('.');

                if (Doc == null)
                {
                    string lad = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    StringBuilder lap = new StringBuilder(lad);
                    lap.Append(@"\HauchBach");
                    DirectoryInfo labi = new DirectoryInfo(lap.ToString());
                    if (!labi.Exists) labi.Create(); // App data folder
                    // Doc is assigned before any Load. If Load throws, later reads find a non-null
                    // Doc and return its null DocumentElement.
                    Doc = new XmlDocument();
                    // With a null resolver, the parser does not fetch external resources named in
                    // the file.
                    Doc.XmlResolver = null;
                    // remote Application Path
                    //
                    //  C:\Program Files\...Folder..
                    //  xxxx.exe
                    //  xxxx.conf
                    // copy to Application_Data
                    //
                    //  ..User..\Local Settings\Application Data\
                    //  xxxx.conf
                    //
                    StringBuilder fn = new StringBuilder(labi.FullName);
                    fn.Append('\\');
                    fn.Append(sa[0]);
                    fn.Append(".conf");
                    lc = new System.IO.FileInfo(fn.ToString());
                    // Lookup order is the per-user copy first, then a file beside the executable,
                    // which is copied over the per-user path. If neither exists, a new document is
                    // written.
                    if (lc.Exists)
                    {
                        Doc.Load(lc.FullName);
                    }
                    else // not exists, check Program folder
                    {
                        StringBuilder exeConfName = new StringBuilder(Application.StartupPath);
                        exeConfName.Append('\\');
                        exeConfName.Append(sa[0]);
                        exeConfName.Append(".conf");
                        FileInfo efi = new FileInfo(exeConfName.ToString());
                        if (efi.Exists)
                        {
                            // Copy file to Application_Data
                            System.IO.File.Copy(efi.FullName, lc.FullName, true);
                            // and open
                            Doc.Load(lc.FullName);
                        }
                        else // not found any, generate empty conf and save them
                        {
                            // The base name becomes the root element's name, so it must be a valid
                            // XML name or LoadXml throws.
                            Doc.LoadXml(@"<?xml version=""1.0"" encoding=""utf-8"" ?><"+sa[0]+@"></"+sa[0]+">");
                            Doc.Save(lc.FullName);
                            Doc = new XmlDocument();
                            Doc.XmlResolver = null;
                            Doc.Load(lc.FullName);
                        }
                    }
                }
                return Doc.DocumentElement;
            }
        }

        /// <summary>
        /// The overloads without a node use RootNode, which loads the file on first use.
        /// </summary>
        public static XmlNode CheckConf(String Name)
        {
            return CheckConf(RootNode, Name, null);
        }
        public static XmlNode CheckConf(String Name, String Default)
        {
            return CheckConf(RootNode, Name, Default);
        }
        public static XmlNode CheckConf(XmlNode RefNode, String Name)
        {
            return CheckConf(RefNode, Name, null);
        }
        /// <summary>
        /// The indexer returns the first child element with that name. A missing element is
        /// created, given Default only when Default is non-empty, appended, and saved at once. An
        /// existing element keeps its text, so Default never overwrites it. Example: with no PORT
        /// child, CheckConf(root, "PORT", "COM1") appends &lt;PORT&gt;COM1&lt;/PORT&gt;, and a
        /// second call returns that same node.
        /// </summary>
        public static XmlNode CheckConf(XmlNode RefNode, String Name, String Default)
        {
            XmlNode no =  RefNode[Name];
            if (no == null)
            {
                no = RefNode.OwnerDocument.CreateNode(XmlNodeType.Element, Name, null);
                if (Default != null)
                    if (Default.Length > 0) no.InnerText = Default;
                RefNode.AppendChild(no);
                Save();
            }
            return no;
        }
        public static void Save()
        {
            // Writes the entire document, so changes made through any node taken from it are saved
            // too.
            if (Doc != null) Doc.Save(lc.FullName);
        }
    
    }
}
