using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AppMonitor3.Tests
{
    /// <summary>
    /// Drives the real main window in this process, each test with its own app data folder.
    /// </summary>
    static class Ui
    {
        public static readonly string Repo = FindRepo();
        public static readonly string ShippedConf = Path.Combine(Repo, "src", "AppMonitor3", "AppMonitor3.conf");
        /// <summary>
        /// The settings file of the window opened last.
        /// </summary>
        public static string Conf;

        static string FindRepo()
        {
            DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(d.FullName, "stubs"))) d = d.Parent;
            return d.FullName;
        }

        public static string NewTempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "am3-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Points app data at a new folder, forgets the loaded settings and returns the path the
        /// settings file of this process (named after its exe) will have; with a source file, it
        /// is put there first.
        /// </summary>
        public static string FreshSettings(string source)
        {
            string home = NewTempDir();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            typeof(Configuration).GetField("Doc", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            string conf = Path.Combine(home, "HauchBach", Path.GetFileName(Application.ExecutablePath).Split('.')[0] + ".conf");
            if (source != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(conf));
                File.Copy(source, conf);
            }
            return Conf = conf;
        }

        /// <summary>
        /// A copy of the shipped settings with each pair's first text replaced by its second.
        /// </summary>
        public static string ConfWith(params string[] pairs)
        {
            string text = File.ReadAllText(ShippedConf);
            for (int i = 0; i < pairs.Length; i += 2) text = text.Replace(pairs[i], pairs[i + 1]);
            string conf = Path.Combine(NewTempDir(), "AppMonitor3.conf");
            File.WriteAllText(conf, text);
            return conf;
        }

        /// <summary>
        /// The main window as Main makes it, shown with the given settings (the shipped ones by
        /// default).
        /// </summary>
        public static AppMonitor3 Open(string source = null)
        {
            FreshSettings(source ?? ShippedConf);
            AppMonitor3 f = new AppMonitor3();
            f.Show();
            Pump(200);
            return f;
        }

        /// <summary>
        /// Runs the real exe as a child process with app data in home, and with a registry folder
        /// if one is given, until done holds (at most 30 s); then ends it.
        /// </summary>
        public static bool RunExeUntil(string home, string registry, Func<bool> done)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppMonitor3.exe"));
            psi.UseShellExecute = false;
            psi.EnvironmentVariables["XDG_DATA_HOME"] = home;
            if (registry != null) psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            using (Process p = Process.Start(psi))
            {
                try
                {
                    return WaitFor(done, 30000);
                }
                finally
                {
                    if (!p.HasExited) p.Kill();
                }
            }
        }

        public static T Get<T>(Control root, string name) where T : Control
        {
            return (T)root.Controls.Find(name, true)[0];
        }

        public static bool WaitFor(Func<bool> done, int ms = 10000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done())
            {
                if (sw.ElapsedMilliseconds > ms) return false;
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            return true;
        }

        public static void Pump(int ms)
        {
            WaitFor(() => false, ms);
        }

        /// <summary>
        /// Does what a click does and returns the text of the message box it shows, closed.
        /// </summary>
        public static string MessageOf(Action click)
        {
            string shown = null;
            OnDialog(box =>
            {
                shown = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.Close();
            });
            click();
            return shown;
        }

        /// <summary>
        /// Runs act on the next modal window (a dialog or a message box) once it shows.
        /// </summary>
        public static void OnDialog(Action<Form> act)
        {
            Timer t = new Timer();
            t.Interval = 50;
            t.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                    if (f.Modal && f.Visible)
                    {
                        t.Stop();
                        act(f);
                        return;
                    }
            };
            t.Start();
        }
    }
}
