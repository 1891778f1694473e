/*
 * The tests run the program's forms on the test thread. TestPhone lays out a sample phone, starts
 * frmSummary (which holds frmMain) and waits for the seven searches. Each test then works menus
 * through private fields read by reflection, and checks list rows, check marks, stored statuses
 * and the dialog texts that DialogAnswers collects. Each test closes the program in a finally
 * block, so a failed assertion still leaves the next test a closed program. The Open and Settings
 * helpers catch their dialogs from Application.Idle or a UI timer, because both handlers run while
 * the menu click is still underway.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Belvizo;
using Xunit;

namespace Belvizo.Tests
{
    // The start: frmSummary creates frmMain and the searches fill the home screen and the tabs
    // from the phone's files; then frmMain's tabs and menus as the user works them.
    public class ProgramTests
    {
        /// <summary>
        /// Fires the menu's Click handlers as if the user chose it; owner may be frmMain or a
        /// frmSettings dialog.
        /// </summary>
        private static void Click(object owner, string menu)
        {
            ((MenuItem)TestPhone.Field(owner, menu)).PerformClick();
        }

        // Each row as the list view shows it: its text, with the second column after " | ".
        private static string[] Rows(frmMain main, string list)
        {
            return ((ListView)TestPhone.Field(main, list)).Items.Cast<ListViewItem>()
                .Select(item => string.Join(" | ", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text))).ToArray();
        }

        /// <summary>
        /// Checks come in the same item order as Rows, so the indexes of the two line up.
        /// </summary>
        private static bool[] Checks(frmMain main, string list)
        {
            return ((ListView)TestPhone.Field(main, list)).Items.Cast<ListViewItem>().Select(item => item.Checked).ToArray();
        }

        // Chooses Open with a row selected; returns the shown details' title and text ("picture"
        // for a picture), read while the dialog is open, and closes it.
        private static string Open(frmMain main, string list, int tab, int row)
        {
            // The tab is set and the form shown before the row is selected, so the menu works on
            // the intended list.
            main.SetTabIndex(tab);
            main.Show();
            ((ListView)TestPhone.Field(main, list)).Items[row].Selected = true;
            string details = null;
            // Idle fires repeatedly while the details dialog pumps messages; the null check keeps
            // only the first capture, and BeginInvoke closes the dialog after this handler returns
            // rather than while it walks OpenForms.
            EventHandler idle = delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form is frmDetails && form.Visible && details == null)
                    {
                        // The first control is taken as the view; for the second gallery row the
                        // result would be "b.png\npicture".
                        Control view = form.Controls[0];
                        details = form.Text + "\n" + (view is PictureBox ? (((PictureBox)view).Image != null ? "picture" : "") : view.Text);
                        form.BeginInvoke(new MethodInvoker(form.Close));
                    }
                }
            };
            // The handler is removed in finally, so a click that throws leaves no handler firing
            // in later tests.
            Application.Idle += idle;
            try
            {
                Click(main, "menuOpen");
            }
            finally
            {
                Application.Idle -= idle;
            }
            // Stays null if no visible frmDetails appeared during the click.
            return details;
        }

        // Opens Settings from the menu; act works the dialog while it is open and closes it.
        private static void Settings(frmMain main, Action<frmSettings> act)
        {
            // A Forms timer ticks on the UI thread, so it also ticks inside the dialog's own
            // message loop. It polls every 50 ms and stops before act, so act runs once even
            // though act's own clicks pump messages.
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                frmSettings form = Application.OpenForms.OfType<frmSettings>().FirstOrDefault(f => f.Visible);
                if (form != null)
                {
                    timer.Stop();
                    act(form);
                }
            };
            timer.Start();
            Click(main, "menuSettings");
            // Disposed only once the click, and with it the dialog, is over.
            timer.Dispose();
        }

        [Fact]
        public void HomeScreenShowsEachKindsFigures()
        {
            TestPhone.UseSample();
            frmSummary home;
            TestPhone.Start(out home);
            try
            {
                // The expected strings carry the program's own spacing, such as "6 items , 6
                // selected" and "2KB", and must match character for character.
                string[] lines = ((SummaryListView)TestPhone.Field(home, "summaryList")).Items.Cast<ListItem>().Select(row => row.line1 + ": " + row.line2).ToArray();
                Assert.Equal(new[]
                {
                    "Call History: 6 items , 6 selected, 0 KB",
                    "Messages: 6 items, 6 selected, 3 KB",
                    "Images: 2 items , 2 selected, 0 KB",
                    "Audio: 2 items , 2 selected, 0 KB",
                    "Videos: 2 items , 2 selected, 0 KB",
                    "Contacts: 3 items , 3 selected, 3 KB",
                    "Calendar & Tasks: 4 items , 4 selected, 2KB",
                    "Archive (Total: 9 Kb): ",
                }, lines);
            }
            finally
            {
                TestPhone.Close(home);
            }
        }

        // A pending schema change whose first column is already there still adds the later
        // ones, and is then deleted.
        [Fact]
        public void StartAppliesEachNewColumnOfAPendingSchemaChange()
        {
            TestPhone.UseSample();
            // The schema file holds statements separated by ';', and is placed in the program's
            // folder before the start reads it.
            string file = Path.Combine(Utilities.GetDir(), "modified.schema");
            File.WriteAllText(file, "ALTER TABLE Contact ADD groupId nvarchar(1024);ALTER TABLE Contact ADD notes nvarchar(1024)");
            frmSummary home;
            TestPhone.Start(out home);
            try
            {
                // The start deletes the file once it has applied the statements.
                Assert.False(File.Exists(file));
                SqlCeConnection cn = new SqlCeConnection("Data Source = \\privodexShared\\Belvizo.sdf;");
                cn.Open();
                // Throws, failing the test, if the notes column was not added.
                new SqlCeCommand("SELECT notes FROM Contact", cn).ExecuteScalar();
                cn.Close();
            }
            finally
            {
                // Deleted again here in case the start failed before it could remove the file.
                File.Delete(file);
                TestPhone.Close(home);
            }
        }

        // A database left in the program's folder cannot be moved to the shared folder, which
        // already holds one: the start says why the lists open without their tabs.
        [Fact]
        public void StartThatCannotMoveAnOldDatabaseSaysWhy()
        {
            TestPhone.UseSample();
            // Creates the database in the shared folder, so moving the old one meets an existing
            // file.
            new Database().CreateDatabase();
            string old = Path.Combine(Utilities.GetDir(), "Belvizo.sdf");
            File.WriteAllText(old, "");
            // Created before the start, so that it answers the message box the start shows.
            DialogAnswers dialogs = new DialogAnswers();
            frmSummary home = null;
            try
            {
                TestPhone.Start(out home);
                // Exactly one dialog, with the path as the program writes it.
                Assert.Equal(new[] { "The file '/privodexShared/Belvizo.sdf' already exists." }, dialogs.Shown);
            }
            finally
            {
                File.Delete(old);
                dialogs.Dispose();
                ((Form)TestPhone.Field(home, "mainForm")).Dispose();
                home.Dispose();
                System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            }
        }

        [Fact]
        public void EachTabListsItsKindsRows()
        {
            TestPhone.UseSample();
            frmSummary home;
            frmMain main = TestPhone.Start(out home);
            try
            {
                // Calls show one column only: a name, or the bare number for the one row that has
                // no name.
                Assert.Equal(new[] { "John Smith", "John Smith", "Mei Ling Tan", "+60198887777", "Ahmad Razak", "John Smith" }, Rows(main, "lstvCallLogs"));
                // Oldest first: received messages by their sender, sent ones by their recipients.
                Assert.Equal(new[]
                {
                    "John Smith | Running 10 minutes late, sorry!",
                    "John Smith | No problem, see you soon.",
                    "Anna Garcia | Dinner on Friday at 7?",
                    "Anna Garcia,John Smith | Friday at 7 works for me.",
                    "+15550199 | Your parcel will arrive tomorrow between 9 and 12.",
                    "Anna Garcia | Look at the view from the hotel!",
                }, Rows(main, "lvMessages"));
                // Media rows are the file names that UseSample wrote into each scan folder.
                Assert.Equal(new[] { "a.jpg", "b.png" }, Rows(main, "lvGallery"));
                Assert.Equal(new[] { "a.mp3", "b.wav" }, Rows(main, "lvAudio"));
                Assert.Equal(new[] { "a.3gp", "b.mp4" }, Rows(main, "lvVideo"));
                Assert.Equal(new[] { "Smith, John", "Garcia, Anna", "Dentist" }, Rows(main, "lvContacts"));
                Assert.Equal(new[] { "Dentist check-up", "Team meeting", "Buy birthday present for John", "Send quarterly report" }, Rows(main, "lvCalendar"));
            }
            finally
            {
                TestPhone.Close(home);
            }
        }

        // Select all, Unselect all and Toggle on the Calendar & Tasks tab: the rows' checks and
        // the statuses that the next archive reads, which a refresh reads back from the database.
        // The tasks are numbered from 1 in their own file, as the appointments are.
        [Fact]
        public void SelectAllUnselectAllAndToggleStoreEachRowsStatus()
        {
            TestPhone.UseSample();
            frmSummary home;
            frmMain main = TestPhone.Start(out home);
            // Reads the in-memory calendar list, where 1 marks a selected item and 0 an unselected
            // one.
            Func<int[]> statuses = () => Utilities.CalendarList.Select(item => item.status).ToArray();
            try
            {
                // Tab 6 is Calendar & Tasks, whose list is lvCalendar.
                main.SetTabIndex(6);
                main.Show();
                Click(main, "menuUnselectAll");
                Assert.Equal(new[] { false, false, false, false }, Checks(main, "lvCalendar"));
                Assert.Equal(new[] { 0, 0, 0, 0 }, statuses());
                Click(main, "menuSelectAll");
                Assert.Equal(new[] { true, true, true, true }, Checks(main, "lvCalendar"));
                Assert.Equal(new[] { 1, 1, 1, 1 }, statuses());
                ((ListView)TestPhone.Field(main, "lvCalendar")).Items[2].Selected = true;
                Click(main, "menuToggleSelect");
                Assert.Equal(new[] { true, true, false, true }, Checks(main, "lvCalendar"));

                // Resets only the calendar search's flags, so the wait below looks at this refresh
                // and not at flags left from the start.
                TestPhone.Expect(6);
                Click(main, "menuRefresh");
                TestPhone.WaitForSearches(main);
                Assert.Equal(new[] { true, true, false, true }, Checks(main, "lvCalendar"));
                // After the refresh the statuses come back from the database, with the toggled row
                // still 0.
                Assert.Equal(new[] { 1, 1, 0, 1 }, statuses());
            }
            finally
            {
                TestPhone.Close(home);
            }
        }

        // The call log, the contacts and the calendar are read in their files' order and listed
        // up to 300: a refresh that hits the cap keeps the stored rows of the items it did not
        // read, with their status, so the sample's unselected items come back unselected.
        [Fact]
        public void RefreshesCappedAt300KeepTheRowsOfItemsNotRead()
        {
            TestPhone.UseSample();
            // Parallel arrays indexed by k: the tab, its list, the sample's item count and the
            // file it reads.
            int[] tabs = { 0, 5, 6 };
            string[] lists = { "lstvCallLogs", "lvContacts", "lvCalendar" };
            int[] counts = { 6, 3, 4 };
            string[] files = { "calllog.txt", "contacts.txt", "appointments.txt" };
            // The sample's file texts are kept so that each file can be restored after the flood.
            string[] kept = files.Select(name => File.ReadAllText(Path.Combine(TestPhone.Dir, name))).ToArray();
            // Ids 100 to 399, which makes 300 items; they are placed before the sample's own
            // items, so the cap is reached before any sample item is read.
            IEnumerable<int> many = Enumerable.Range(100, 300);
            string[] added =
            {
                string.Concat(many.Select(i => new DateTime(2027, 1, 1).AddMinutes(i).ToString("yyyy-MM-dd HH:mm:ss|yyyy-MM-dd HH:mm:ss") + "|missed|+15550100|\n")),
                string.Concat(many.Select(i => "Id: " + i + "\nFileAs: Person " + i + "\n\n")),
                string.Concat(many.Select(i => "Id: " + i + "\nSubject: Meeting " + i + "\nStart: 2024-06-03 09:00:00\nEnd: 2024-06-03 10:00:00\n\n")),
            };
            frmSummary home;
            frmMain main = TestPhone.Start(out home);
            DialogAnswers dialogs = new DialogAnswers();
            try
            {
                main.Show();
                for (int k = 0; k < tabs.Length; k++)
                {
                    main.SetTabIndex(tabs[k]);
                    // Unselects the sample's items first, so that the database stores them with
                    // status 0.
                    Click(main, "menuUnselectAll");
                    // The first refresh hits the cap without reading the sample's items; the
                    // second reads the sample alone. Its rows must then come back unselected from
                    // the stored ones.
                    foreach (string text in new[] { added[k] + kept[k], kept[k] })
                    {
                        File.WriteAllText(Path.Combine(TestPhone.Dir, files[k]), text);
                        TestPhone.Expect(tabs[k]);
                        Click(main, "menuRefresh");
                        TestPhone.WaitForSearches(main);
                    }
                    // A fresh bool array is all false, one entry per sample item.
                    Assert.Equal(new bool[counts[k]], Checks(main, lists[k]));
                }
                Assert.Equal(new[]
                {
                    "Found more than 300 calls; only these are listed.",
                    "Found more than 300 contacts; only these are listed.",
                    "Found more than 300 calendar items; only these are listed.",
                }, dialogs.Shown.Distinct());
            }
            finally
            {
                dialogs.Dispose();
                TestPhone.Close(home);
            }
        }

        [Fact]
        public void OpenShowsTheSelectedItemsDetails()
        {
            TestPhone.UseSample();
            frmSummary home;
            frmMain main = TestPhone.Start(out home);
            try
            {
                // Row 2 of the call log is the call with Mei Ling Tan, and the details title is
                // "CallLogs".
                string call = Open(main, "lstvCallLogs", 0, 2);
                Assert.StartsWith("CallLogs\n", call);
                Assert.Contains("Mei Ling Tan", call);
                Assert.Contains("+60387654321", call);
                Assert.Contains(" 12 min 43 s", call);
                // An image is shown as the picture.
                string image = Open(main, "lvGallery", 2, 1);
                // An image's details title is its file name.
                Assert.Equal(Utilities.ImageList[1].fileName + "\npicture", image);
            }
            finally
            {
                TestPhone.Close(home);
            }
        }

        // Settings: OK with another image folder lists the Images tab from it; OK with the
        // automatic backup on and a time that isn't HH:mm is refused and saves nothing.
        [Fact]
        public void SettingsChangeTheImageFolderAndRefuseABadTime()
        {
            TestPhone.UseSample();
            // A new folder inside the phone's folder, holding one picture copied from the sample.
            string photos = Path.Combine(TestPhone.Dir, "photos");
            Directory.CreateDirectory(photos);
            File.Copy(Path.Combine(TestPhone.Dir, "john.png"), Path.Combine(photos, "c.png"));
            frmSummary home;
            frmMain main = TestPhone.Start(out home);
            DialogAnswers dialogs = new DialogAnswers();
            try
            {
                main.SetTabIndex(2);
                main.Show();
                // Expected before the dialog opens, because OK starts the image search again.
                TestPhone.Expect(2);
                Settings(main, form =>
                {
                    ((TextBox[])TestPhone.Field(form, "txtScan"))[0].Text = photos.Replace('/', '\\');
                    Click(form, "menuOK");
                });
                TestPhone.WaitForSearches(main);
                Assert.Equal(new[] { "c.png" }, Rows(main, "lvGallery"));

                // The settings file's content before the second dialog, to show below that nothing
                // was written.
                string saved = File.ReadAllText("/rsevenShared/data.dat");
                bool stayedOpen = false;
                Settings(main, form =>
                {
                    ((TextBox[])TestPhone.Field(form, "txtScan"))[1].Text = photos.Replace('/', '\\');
                    ((CheckBox)TestPhone.Field(form, "chkSchedule")).Checked = true;
                    ((TextBox)TestPhone.Field(form, "txtTime")).Text = "7pm";
                    // OK with a bad time shows a message box, which DialogAnswers answers; the
                    // dialog itself stays visible.
                    Click(form, "menuOK");
                    stayedOpen = form.Visible;
                    // Cancel closes the dialog without saving the changed folder or the schedule.
                    Click(form, "menuCancel");
                });
                Assert.True(stayedOpen);
                Assert.Equal(new[] { "Enter the backup time as HH:mm, e.g. 02:30." }, dialogs.Shown);
                // An unchanged file shows that neither the second folder nor the schedule was
                // saved.
                Assert.Equal(saved, File.ReadAllText("/rsevenShared/data.dat"));
            }
            finally
            {
                dialogs.Dispose();
                TestPhone.Close(home);
            }
        }
    }
}
