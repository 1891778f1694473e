using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Belvizo.Tests
{
    // Lays out a clean phone for a test: the device folder, the settings file and the database;
    // starts the program on it and waits for its searches.
    internal static class TestPhone
    {
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "belvizo-phone");

        public static void Reset()
        {
            if (Directory.Exists(Dir))
            {
                Directory.Delete(Dir, true);
            }
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("PHONE_DIR", Dir);
            Directory.CreateDirectory("/rsevenShared");
            Directory.CreateDirectory("/privodexShared");
            File.Delete("/rsevenShared/data.dat");
            File.Delete("/privodexShared/Belvizo.sdf");
        }

        // A clean phone holding the sample device folder, two files of each media kind under the
        // scan folders, and the settings that point the program at them.
        public static void UseSample()
        {
            Reset();
            string sample = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(sample, "stubs/Phone/sample")))
            {
                sample = Path.GetDirectoryName(sample.TrimEnd('/'));
            }
            CopyFolder(Path.Combine(sample, "stubs/Phone/sample"), Dir);
            string[] kinds = { "image", "audio", "video" };
            string[][] files = { new[] { "a.jpg", "b.png" }, new[] { "a.mp3", "b.wav" }, new[] { "a.3gp", "b.mp4" } };
            for (int k = 0; k < kinds.Length; k++)
            {
                string folder = Path.Combine(Dir, kinds[k]);
                Directory.CreateDirectory(folder);
                foreach (string name in files[k])
                {
                    using (System.Drawing.Bitmap picture = new System.Drawing.Bitmap(8, 8))
                    {
                        picture.Save(Path.Combine(folder, name), System.Drawing.Imaging.ImageFormat.Png);
                    }
                }
                Utilities.SaveUserConfigFile("[" + kinds[k] + " path]", folder.TrimStart('/'));
                Utilities.SaveUserConfigFile("[" + kinds[k] + " restore path]", Path.Combine(Dir, "restored").TrimStart('/'));
            }
        }

        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            foreach (string folder in Directory.GetDirectories(from))
            {
                CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
            }
        }

        // Starts the program as Program.Main does and waits until the seven searches are done.
        public static frmMain Start(out frmSummary home)
        {
            home = new frmSummary(new string[0]);
            frmMain main = (frmMain)typeof(frmSummary).GetField("mainForm", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(home);
            home.Show();
            WaitForSearches(main);
            return main;
        }

        public static void WaitForSearches(frmMain main)
        {
            Pump(() => !(main.isCallLogRunning || main.isMessagesRunning || main.isImageRunning || main.isAudioRunning
                || main.isVideoRunning || main.isContactRunning || main.isCalendarRunning));
        }

        // Runs the message loop until done() holds; fails after a minute.
        public static void Pump(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddMinutes(1);
            do
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
                Assert.True(DateTime.Now < end, "timed out");
            }
            while (!done());
        }
    }

    // The backup server stand-in (stubs/Server) on a free port with a fresh data folder; the
    // program is pointed at it.
    internal sealed class TestServer : IDisposable
    {
        public readonly string Data = Path.Combine(Path.GetTempPath(), "belvizo-server-" + Guid.NewGuid().ToString("N"));
        private readonly BackupServer.Server server;
        private readonly string oldUrl = Constants.URL_SERVER;

        public TestServer(string accounts)
        {
            Directory.CreateDirectory(this.Data);
            File.WriteAllText(Path.Combine(this.Data, "accounts.txt"), accounts);
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            this.server = new BackupServer.Server(port, this.Data);
            this.server.Start();
            Constants.URL_SERVER = "http://127.0.0.1:" + port + "/app/servlet/mobileServlet";
            Utilities.SaveUserConfigFile("[url]", Constants.URL_SERVER);
        }

        // Takes the server away mid-run: later requests are refused.
        public void Stop()
        {
            this.server.Stop();
        }

        public void Dispose()
        {
            this.server.Stop();
            Constants.URL_SERVER = this.oldUrl;
            Directory.Delete(this.Data, true);
        }
    }
}
