/*
 * Tests of what the program does unattended: a scheduled backup that uploads to a TestServer, and
 * an SMS appended to the phone's inbox file while the program runs. Each test starts from
 * TestPhone.UseSample, starts the program, and records every dialog through DialogAnswers. Instead
 * of sleeping, each test runs the message loop with TestPhone.Pump until a condition holds.
 * Cleanup is in finally blocks that dispose the dialog recorder and close the home form, so a
 * failed assertion does not leave the program running for the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Belvizo;
using Xunit;

namespace Belvizo.Tests
{
    // What runs without the user: the scheduled automatic backup and a message arriving while
    // the program runs.
    public class AutoTests
    {
        /// <summary>
        /// Pumps until a deadline fixed once at the call, so PumpFor(1500) returns about 1.5 s
        /// later however often the loop wakes. It is used where nothing observable marks the end,
        /// such as a second raise that must not happen or a dialog that may still be on its way.
        /// </summary>
        private static void PumpFor(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            TestPhone.Pump(() => DateTime.Now >= end);
        }

        [Fact]
        public void ScheduleDueNowRunsTheAutomaticBackupOnceWithoutADialog()
        {
            TestPhone.UseSample();
            // The server's one account line matches the user name and password saved just below,
            // so the scheduled run can log on without asking.
            using (TestServer server = new TestServer("alice|secret|50000000\n"))
            {
                Utilities.SaveUserConfigFile(Constants.USERNAME_SECTION, "alice");
                Utilities.SaveUserConfigFile(Constants.PASSWORD_SECTION, "secret");
                frmSummary home;
                frmMain main = TestPhone.Start(out home);
                DialogAnswers dialogs = new DialogAnswers();
                // The scheduler is a private field of frmMain, fetched by name. Counting
                // SchedulerRaised lets the test see a second raise of the same minute, which the
                // run's own restart could cause.
                Schedule scheduler = (Schedule)TestPhone.Field(main, "scheduler");
                int raised = 0;
                scheduler.SchedulerRaised += delegate { raised++; };
                try
                {
                    // The schedule is set to the current minute, so that minute must not end before
                    // the scheduler has looked.
                    TestPhone.Pump(() => DateTime.Now.Second >= 2 && DateTime.Now.Second < 40);
                    scheduler.Stop();
                    // This makes a daily run due in the current minute; a call at 14:05:10 stores
                    // "14:05". The window pumped above keeps that minute from ending before the
                    // scheduler checks.
                    Utilities.SetScheduler("1", Schedule.DAILY, "", DateTime.Now.ToString("HH:mm"));
                    TestPhone.Expect();
                    scheduler.Start();
                    // A non-empty last-item record from the backup is the first observable sign
                    // that the run has finished.
                    TestPhone.Pump(() => Utilities.GetAutoBackupLastItem().Length > 0);
                    // The run ends by starting the scheduler again, which must not raise the same time.
                    PumpFor(1500);
                    TestPhone.WaitForSearches(main);
                    // The schedule is switched off here before asserting and again in finally, so
                    // a failure cannot leave a daily run set for later tests.
                    Utilities.SetScheduler("0", Schedule.DAILY, "", "");

                    // Exactly one raise: the scheduler started again at the end of the run must
                    // not fire a second time for a minute it has already served.
                    Assert.Equal(1, raised);
                    Assert.Empty(dialogs.Shown);
                    Assert.StartsWith("6,6,2,2,2,3,4,", Utilities.GetAutoBackupLastItem());
                    // One .txt file per uploaded item in the server's folder for this account, so
                    // the count checks that the whole sample went up in one run.
                    Assert.Equal(25, Directory.GetFiles(Path.Combine(server.Data, "items/alice"), "*.txt").Length);
                }
                finally
                {
                    Utilities.SetScheduler("0", Schedule.DAILY, "", "");
                    dialogs.Dispose();
                    TestPhone.Close(home);
                }
            }
        }

        [Fact]
        public void MessageArrivingWhileRunningIsAddedWithItsCell()
        {
            TestPhone.UseSample();
            frmSummary home;
            frmMain main = TestPhone.Start(out home);
            DialogAnswers dialogs = new DialogAnswers();
            try
            {
                // The new record follows the inbox file's existing format, and its delivery time
                // is now, so it is newer than everything already in the folder.
                File.AppendAllText(Path.Combine(TestPhone.Dir, "messages/SMS/Inbox.txt"), "\n\nId: 4\nFrom: Mary Jones <+15550177>\n"
                    + "To: +15550100\nSubject: Call me back\nDelivered: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\n");
                Database db = new Database();
                Messages found = new Messages();
                // Polls the program's database until the message appears under an id built from
                // kind, folder and the record's Id.
                TestPhone.Pump(() => db.IsMessageExist("SMS-Inbox-4", ref found));
                // One delivered before the folder's newest message is recorded as itself too.
                File.AppendAllText(Path.Combine(TestPhone.Dir, "messages/SMS/Inbox.txt"), "\n\nId: 5\nFrom: Mary Jones <+15550177>\n"
                    + "To: +15550100\nSubject: Sent last week\nDelivered: 2024-05-01 08:00:00\n");
                Messages earlier = new Messages();
                // The second record has a past delivery time, so it is older than the folder's
                // newest message.
                TestPhone.Pump(() => db.IsMessageExist("SMS-Inbox-5", ref earlier));
                List<Messages> rows = new List<Messages>();
                db.LoadMessage(rows);
                // The test's own connection is closed before pumping further, so it is not held
                // open while the program keeps working.
                db.CloseCn();
                Messages row = rows.Find(m => m.ItemID == "SMS-Inbox-4");
                PumpFor(1000);

                Assert.Equal(1, found.status);
                // The message must be stored with these four cell values, compared in order.
                Assert.Equal(new[] { "502", "12", "1234", "5678" }, new[] { row.MCC, row.MNC, row.LAC, row.CellId });
                // Exactly one dialog announces the new message, with its subject first and then
                // its sender.
                Assert.Single(dialogs.Shown, text => text.StartsWith("Call me back, from Mary Jones"));
            }
            finally
            {
                dialogs.Dispose();
                TestPhone.Close(home);
            }
        }
    }
}
