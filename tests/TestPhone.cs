using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        // Each test's phone has a folder of its own: the programs that earlier tests started
        // still watch theirs.
        public static string Dir { get; private set; }

        // The programs that earlier tests started keep pool threads waiting on their windows;
        // the in-process server and the client's requests need pool threads at once.
        static TestPhone()
        {
            System.Threading.ThreadPool.SetMinThreads(64, 64);
            frmMain.updateSyncData += Started;
        }

        // The searches report their start and their end through frmMain.updateSyncData on their
        // own threads, so neither is missed however short a search is. Expect names the searches
        // that an action is about to start (all seven when none is named).
        private static readonly bool[] started = new bool[7];
        private static readonly bool[] ended = new bool[7];
        private static int[] expected = new int[0];

        public static void Expect(params int[] kinds)
        {
            lock (started)
            {
                expected = kinds.Length > 0 ? kinds : Enumerable.Range(0, 7).ToArray();
                foreach (int kind in expected)
                {
                    started[kind] = false;
                    ended[kind] = false;
                }
            }
        }

        private static void Started(object sender, UpdateSyncDataEventArgs e)
        {
            lock (started)
            {
                if (e.dataType < 7 && e.processing)
                {
                    started[e.dataType] = true;
                }
            }
        }

        // Subscribed after the home screen, so that an end seen here has been shown there too.
        private static void Ended(object sender, UpdateSyncDataEventArgs e)
        {
            lock (started)
            {
                if (e.dataType < 7)
                {
                    ended[e.dataType] = !e.processing;
                }
            }
        }

        public static void Reset()
        {
            if (Dir != null && Directory.Exists(Dir))
            {
                Directory.Delete(Dir, true);
            }
            Dir = Path.Combine(Path.GetTempPath(), "belvizo-phone-" + Guid.NewGuid().ToString("N"));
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
            Expect();
            home = new frmSummary(new string[0]);
            // No search can end before the message loop runs: each ends after an Invoke.
            frmMain.updateSyncData -= Ended;
            frmMain.updateSyncData += Ended;
            frmMain main = MainOf(home);
            home.Show();
            WaitForSearches(main);
            return main;
        }

        // A private field of one of the program's objects, as the tests read it.
        public static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        private static frmMain MainOf(frmSummary home)
        {
            return (frmMain)Field(home, "mainForm");
        }

        // Ends the program as leaving it does: the forms close and its schedule stops, so that
        // it runs no backup during a later test.
        public static void Close(frmSummary home)
        {
            frmMain main = MainOf(home);
            ((Schedule)Field(main, "scheduler")).Stop();
            home.Close();
            home.Dispose();
            main.Dispose();
            // The test thread was the program's UI thread; a later test's blocking requests on it
            // must not have Mono's network code post its continuations to that dead UI context.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
        }

        // Waits until each expected search has reported its start, then its end, and cleared its
        // flag.
        public static void WaitForSearches(frmMain main)
        {
            Pump(() =>
            {
                bool[] running = { main.isCallLogRunning, main.isMessagesRunning, main.isImageRunning, main.isAudioRunning,
                    main.isVideoRunning, main.isContactRunning, main.isCalendarRunning };
                lock (started)
                {
                    return expected.All(kind => started[kind] && ended[kind] && !running[kind]);
                }
            });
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
        private static readonly HashSet<int> usedPorts = new HashSet<int>();

        public TestServer(string accounts)
        {
            Directory.CreateDirectory(this.Data);
            File.WriteAllText(Path.Combine(this.Data, "accounts.txt"), accounts);
            // A port is used once: the client keeps connections to a port alive, and one left
            // open to an earlier test's server would never be answered.
            int port;
            do
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            while (!usedPorts.Add(port));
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

    // Answers the dialogs a run shows (message boxes, frmConflict) from a timer on the UI thread,
    // on the thread that shows each one, and keeps their texts.
    internal sealed class DialogAnswers : IDisposable
    {
        public readonly List<string> Shown = new List<string>();
        public DialogResult ConflictAnswer = DialogResult.Yes;
        public int Conflicts;
        private readonly Timer timer = new Timer();

        public DialogAnswers()
        {
            this.timer.Interval = 50;
            this.timer.Tick += this.Answer;
            this.timer.Start();
        }

        private void Answer(object sender, EventArgs e)
        {
            Form[] forms;
            try
            {
                forms = Application.OpenForms.Cast<Form>().ToArray();
            }
            catch (InvalidOperationException)
            {
                return;
            }
            foreach (Form form in forms)
            {
                bool conflict = form is frmConflict;
                if (form.Tag == this || !form.Visible || !form.IsHandleCreated || !(conflict || form.GetType().Name == "MessageBoxForm"))
                {
                    continue;
                }
                form.Tag = this;
                DialogResult answer = DialogResult.Yes;
                if (conflict)
                {
                    this.Conflicts++;
                    answer = this.ConflictAnswer;
                }
                else
                {
                    FieldInfo field = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    string text = field == null ? form.Text : Convert.ToString(field.GetValue(form));
                    this.Shown.Add(text);
                    // The question about a newer build is answered No, which keeps the program running.
                    answer = text.Contains("newer version") ? DialogResult.No : DialogResult.Yes;
                }
                form.BeginInvoke(new MethodInvoker(delegate { form.DialogResult = answer; }));
            }
        }

        public void Dispose()
        {
            this.timer.Stop();
            this.timer.Dispose();
        }
    }
}
