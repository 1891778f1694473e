using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Belvizo;
using Xunit;

namespace Belvizo.Tests
{
    // A manual archive as the home screen's archive row starts it (StartSyncing, then ThreadUpload
    // on mBW), against the server stand-in, with the account stored so no logon dialog appears.
    // Message boxes are answered as they open (DialogAnswers).
    public class ArchiveTests : IDisposable
    {
        private readonly DialogAnswers answers;

        public ArchiveTests()
        {
            TestPhone.UseSample();
            this.answers = new DialogAnswers();
        }

        public void Dispose()
        {
            this.answers.Dispose();
        }

        private static List<object> Items()
        {
            List<object> items = new List<object>();
            items.AddRange(Utilities.CallLogsList);
            items.AddRange(Utilities.MessageList);
            items.AddRange(Utilities.ImageList);
            items.AddRange(Utilities.AudioList);
            items.AddRange(Utilities.VideoList);
            items.AddRange(Utilities.ContactsList);
            items.AddRange(Utilities.CalendarList);
            return items;
        }

        private static int Status(object item)
        {
            Contacts contact = item as Contacts;
            return contact != null ? contact.status : (int)item.GetType().GetProperty("status").GetValue(item, null);
        }

        // Starts the program with the user's account stored, archives as the archive row does, and
        // waits until the run has ended and the lists are searched again.
        private static void Archive(string user, Action<frmMain> beforeRun, out frmSummary home)
        {
            Utilities.SaveUserConfigFile(Constants.USERNAME_SECTION, user);
            Utilities.SaveUserConfigFile(Constants.PASSWORD_SECTION, "secret");
            frmMain main = TestPhone.Start(out home);
            if (beforeRun != null)
            {
                beforeRun(main);
            }
            TestPhone.Expect();
            main.StartSyncing();
            TestPhone.Pump(() => !(bool)TestPhone.Field(main, "isUploadThreadRunning"));
            TestPhone.WaitForSearches(main);
        }

        // The kinds of the items stored on the server for the user.
        private static string[] ServerKinds(TestServer server, string user)
        {
            string folder = Path.Combine(server.Data, "items", user);
            return Directory.GetFiles(folder, "*.txt").Select(f => File.ReadAllLines(f).First(l => l.StartsWith("kind=")).Substring(5)).OrderBy(k => k).ToArray();
        }

        [Fact]
        public void ArchiveSendsOneItemOfEachKindAndMarksItArchived()
        {
            // One item of each kind: John Smith (with his photo), an appointment, a call, the MMS
            // with its picture, and one image, audio and video file.
            string dir = TestPhone.Dir;
            File.WriteAllText(Path.Combine(dir, "contacts.txt"), File.ReadAllText(Path.Combine(dir, "contacts.txt")).Split(new[] { "\n\n" }, StringSplitOptions.None)[0]);
            File.WriteAllText(Path.Combine(dir, "appointments.txt"), File.ReadAllText(Path.Combine(dir, "appointments.txt")).Split(new[] { "\n\n" }, StringSplitOptions.None)[0]);
            File.Delete(Path.Combine(dir, "tasks.txt"));
            File.WriteAllText(Path.Combine(dir, "calllog.txt"), File.ReadAllLines(Path.Combine(dir, "calllog.txt"))[0]);
            Directory.Delete(Path.Combine(dir, "messages", "SMS"), true);
            File.Delete(Path.Combine(dir, "image", "b.png"));
            File.Delete(Path.Combine(dir, "audio", "b.wav"));
            File.Delete(Path.Combine(dir, "video", "b.mp4"));
            using (TestServer server = new TestServer("alice|secret|1000000\n"))
            {
                List<object> items = null;
                frmSummary home;
                Archive("alice", main => items = Items(), out home);
                try
                {
                    Assert.Equal(7, items.Count);
                    Assert.All(items, item => Assert.Equal(2, Status(item)));
                    Assert.Equal(new[] { "calendar", "calllog", "contact", "media", "media", "media", "sms" }, ServerKinds(server, "alice"));
                    string folder = Path.Combine(server.Data, "items", "alice");
                    Assert.Equal(4, Directory.GetFiles(folder, "*.bin").Length);
                    Assert.Single(Directory.GetFiles(folder, "*.a*"), f => !f.EndsWith(".ack"));
                    // The summary counts each kind once; the searches after the run list nothing
                    // left to archive, so a second archive would send nothing.
                    Assert.StartsWith("1,1,1,1,1,1,1,0,0,0,0,0,0,0,0,", Utilities.GetAutoBackupLastItem());
                    // The question counts the checked items; the summary counts what went up.
                    Assert.Equal(new[]
                    {
                        "Archive 7 items (2 Kb) to the backup server?",
                        "Call History: 1\r\nMessages: 1\r\nImages: 1\r\nAudio: 1\r\nVideos: 1\r\nContacts: 1\r\nCalendar & Tasks: 1\r\n"
                            + "\r\nTotal: 5 KB\r\n\r\nYour storage is nearly full. Space left: 994 KB\r\n",
                    }, this.answers.Shown);
                    Assert.Empty(Items());
                }
                finally
                {
                    TestPhone.Close(home);
                }
            }
        }

        [Fact]
        public void UploadPastTheQuotaIsRefusedAndReported()
        {
            using (TestServer server = new TestServer("bob|secret|4000\n"))
            {
                List<object> items = null;
                frmSummary home;
                Archive("bob", main => items = Items(), out home);
                try
                {
                    // The contacts (John with his photo) and the first call fit in the quota; the
                    // server refused the next call, and each later item, for the quota.
                    Assert.Equal(new[] { "calllog", "contact", "contact", "contact" }, ServerKinds(server, "bob"));
                    Assert.Equal(4, items.Count(item => Status(item) == 2));
                    Assert.Equal(2, Status(items[0]));
                    Assert.Equal(1, Status(items[1]));
                    // The summary's limit flag is set by the server's EXCEED_LIMIT answer.
                    Assert.StartsWith("1,0,0,0,0,3,0,", Utilities.GetAutoBackupLastItem());
                    Assert.Equal("1", Utilities.GetAutoBackupLastItem().Split(',')[16]);
                }
                finally
                {
                    TestPhone.Close(home);
                }
            }
        }

        // An account that already holds more than 2 GB: the run still shows and saves its summary,
        // with the whole used size.
        [Fact]
        public void ArchiveToAnAccountHoldingMoreThan2GBShowsItsSummary()
        {
            using (TestServer server = new TestServer("alice|secret|5000000000\n"))
            {
                Directory.CreateDirectory(Path.Combine(server.Data, "items", "alice"));
                using (FileStream old = File.Create(Path.Combine(server.Data, "items", "alice", "old.bin")))
                {
                    old.SetLength(3000000000);
                }
                frmSummary home;
                Archive("alice", null, out home);
                try
                {
                    Assert.StartsWith("6,6,2,2,2,3,4,", Utilities.GetAutoBackupLastItem());
                    Assert.True(long.Parse(Utilities.GetAutoBackupLastItem().Split(',')[15]) > 3000000000);
                    Assert.Contains("\r\nTotal: 30000", this.answers.Shown.Last());
                }
                finally
                {
                    TestPhone.Close(home);
                }
            }
        }

        [Fact]
        public void ServerLostMidRunStopsAtTheNextItem()
        {
            TestServer server = new TestServer("alice|secret|1000000\n");
            List<string> uploads = new List<string>();
            List<object> items = null;
            frmSummary home;
            try
            {
                // The server goes away as the first call log is about to be sent.
                Archive("alice", main =>
                {
                    items = Items();
                    // Opening the lists (frmMain's Load) builds the progress form.
                    main.Show();
                    Label status = (Label)TestPhone.Field(TestPhone.Field(main, "formConnection"), "labelDisplayText");
                    status.TextChanged += delegate
                    {
                        if (status.Text.StartsWith("Upload : "))
                        {
                            uploads.Add(status.Text);
                            if (uploads.Count == 4)
                            {
                                server.Stop();
                            }
                        }
                    };
                }, out home);
            }
            finally
            {
                server.Dispose();
            }
            try
            {
                Assert.Equal(4, uploads.Count);
                Assert.All(items.OfType<Contacts>(), item => Assert.Equal(2, Status(item)));
                Assert.All(items.Where(item => !(item is Contacts)), item => Assert.Equal(1, Status(item)));
                Assert.StartsWith("0,0,0,0,0,3,0,", Utilities.GetAutoBackupLastItem());
            }
            finally
            {
                TestPhone.Close(home);
            }
        }
    }
}
