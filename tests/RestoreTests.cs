/*
 * Tests that play two phones against one TestServer. The P1 helpers point PHONE_DIR at a temp
 * folder and upload items with the client's own builders (PackedLogon, PackedContacts, Calendar,
 * Gallery), as another phone would. The P2 helpers point PHONE_DIR back at TestPhone.Dir, start
 * the program and drive manual archive runs. Assertions then read the phone's Outlook store, its
 * settings and the server's data folder: item .txt files with rev= lines and .ack files with one
 * line per phone. PHONE_DIR and the phone id are process-wide, so the order of Logon,
 * UseSecondPhone and StartSecondPhone decides which phone a call acts for.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Belvizo;
using Microsoft.WindowsMobile.PocketOutlook;
using PackedData;
using Xunit;

namespace Belvizo.Tests
{
    // The restore side of a manual archive run (ThreadUpload started from StartSyncing) on a
    // second phone: the server stand-in holds what another phone uploaded with the client's own
    // builders, and the program brings it onto this phone.
    public class RestoreTests : IDisposable
    {
        private readonly TestServer server;
        /// <summary>
        /// P1's folder, deleted in the constructor so that every test starts with no P1 files left
        /// from earlier runs.
        /// </summary>
        private readonly string phone1 = Path.Combine(Path.GetTempPath(), "belvizo-phone1");
        /// <summary>
        /// P2's image folder, which StartSecondPhone also makes the image restore folder, so
        /// restored pictures land here.
        /// </summary>
        private readonly string images;
        private frmSummary home;
        private frmMain main;
        private DialogAnswers dialogs;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a reset phone and a fresh
        /// server with both accounts and group 5, whose members are both accounts.
        /// </summary>
        public RestoreTests()
        {
            TestPhone.Reset();
            this.images = Path.Combine(TestPhone.Dir, "image");
            this.server = new TestServer("alice|secret|50000000\nbob|pw|50000000\n");
            File.WriteAllText(Path.Combine(this.server.Data, "groups.txt"), "5|Family|alice,bob\n");
            if (Directory.Exists(this.phone1))
            {
                Directory.Delete(this.phone1, true);
            }
        }

        public void Dispose()
        {
            // Both checks are needed because tests that never start P2, such as the chunked-reply
            // test, leave dialogs and home null.
            if (this.dialogs != null)
            {
                this.dialogs.Dispose();
            }
            if (this.home != null)
            {
                TestPhone.Close(this.home);
            }
            // PHONE_DIR is set back to TestPhone.Dir in case the test ended while acting as P1, so
            // later tests see P2's folder.
            Environment.SetEnvironmentVariable("PHONE_DIR", TestPhone.Dir);
            this.server.Dispose();
        }

        // ---- the other phone (P1), which uploads with the client's builders ----

        private PackedCommon Logon(string user, string password)
        {
            // PHONE_DIR is switched before the phone id is saved, so the id goes to P1's settings;
            // UseSecondPhone does the same for P2.
            Environment.SetEnvironmentVariable("PHONE_DIR", this.phone1);
            Utilities.SaveUserConfigFile(Constants.PHONEID_SECTION, "P1");
            bool loggedIn = false;
            string sid = "", limit = "", used = "", paid = "";
            // Only the session id is kept from the logon reply. Callers reuse the returned
            // PackedCommon and set its typeID before each upload.
            Utilities.ParseLoginXML(Post(PackedLogon.logon(Constants.Login, user, password, new PackedCommon())), ref loggedIn, ref sid, ref limit, ref used, ref paid);
            Assert.True(loggedIn);
            PackedCommon common = new PackedCommon();
            common.sessionID = sid;
            return common;
        }

        private static Stream Post(string body)
        {
            Stream reply;
            Assert.True(new ThreadNetwork(null, Constants.URL_SERVER, ThreadNetwork.ConnectionType.MARKUP, null, body).BlockingUpload(out reply));
            // The reply is copied into memory and the network stream closed, so callers can parse
            // it from the start after the connection is gone.
            MemoryStream copy = new MemoryStream();
            reply.CopyTo(copy);
            reply.Close();
            copy.Position = 0;
            return copy;
        }

        private static string Send(string body, NameValueCollection parts)
        {
            Stream reply;
            // Multipart parts (photos and gallery files) go as a binary upload; anything else goes
            // through Post as markup.
            if (parts != null)
            {
                Assert.True(new ThreadNetwork(null, Constants.URL_SERVER, ThreadNetwork.ConnectionType.MARKUP, parts).BlockingUploadBinary(out reply));
            }
            else
            {
                reply = Post(body);
            }
            string errMsg, localId, serverId;
            // The parser's error text is the assertion message, so a rejected upload reports why.
            // The returned server id becomes the item's id on the server.
            Assert.True(Utilities.processSyncResp(reply, out errMsg, out localId, out serverId), errMsg);
            return serverId;
        }

        // Stores the contact on P1 (new, or changed when record names it) and uploads it, with a
        // photo when one is named.
        private Contacts UploadContact(PackedCommon common, Contacts record, string firstName, string mobile, string photo)
        {
            // An itemID of 0 means the contact is new; otherwise the existing Outlook contact is
            // opened by that id, so a second call for the same record changes the same contact.
            Contact contact = record.itemID == 0 ? new Contact() : new Contact(new ItemId((int)record.itemID));
            contact.FirstName = firstName;
            contact.FileAs = firstName;
            contact.MobileTelephoneNumber = mobile;
            new OutlookSession().Contacts.Items.Add(contact);
            // Both ids are stored on record, the Outlook one here and the server's contact id on
            // the next line, so a later call can send a change to the same server item, as the
            // conflict test does.
            record.itemID = Convert.ToInt64(contact.ItemId.ToString());
            common.typeID = (int)Constants.typeID.Contact;
            record.contactId = Convert.ToInt32(Send(PackedContacts.uploadContacts(common, contact, record), null));
            if (photo != null)
            {
                // The photo is sent only after the contact upload, because it is packed from the
                // record that now carries the server's contact id.
                Send(null, PackedContacts.uploadContactPhoto(common, record, photo));
            }
            return record;
        }

        /// <summary>
        /// Every entry gets the same location, category and a one-hour length; more lets a test set
        /// weekdays or a group before the entry is packed.
        /// </summary>
        private static void UploadCalendar(PackedCommon common, int type, string subject, DateTime start, Action<Calendar> more = null)
        {
            Calendar cal = new Calendar();
            cal.calendarTypeID = type;
            cal.subject = subject;
            cal.location = "Room 1";
            cal.categories = "Work";
            cal.calendarDetails = "";
            cal.startDateTime = start;
            cal.endDateTime = start.AddHours(1);
            cal.repeatUntil = "";
            if (more != null)
            {
                more(cal);
            }
            common.typeID = (int)Constants.typeID.Calendar;
            Send(cal.PackedData(common), null);
        }

        // The server's item of that subject is changed, so that the phones that hold it get it again.
        private void Revise(string subject)
        {
            // Single throws unless exactly one stored item has that subject line. The appended
            // rev= line changes the file's content, which the tests rely on to make P2 fetch the
            // item again.
            string item = Directory.GetFiles(Path.Combine(this.server.Data, "items"), "*.txt", SearchOption.AllDirectories)
                .Single(f => File.ReadAllLines(f).Contains("calendarSubject=" + subject));
            File.AppendAllText(item, "rev=" + DateTime.Now.Ticks + "\n");
        }

        private static Appointment PhoneAppointment(string subject)
        {
            // Fails the test unless exactly one appointment on the phone has that subject.
            return Assert.Single(new OutlookSession().Appointments.Items.Cast<Appointment>(), a => a.Subject == subject);
        }

        private static string Picture(string path, Color color)
        {
            // Only pixel (0,0) is colored, so comparing that one pixel shows whose photo came
            // back.
            using (Bitmap picture = new Bitmap(4, 4))
            {
                picture.SetPixel(0, 0, color);
                picture.Save(path, ImageFormat.Png);
            }
            return path;
        }

        // ---- this phone (P2), on which the program runs ----

        // An empty phone of alice's with empty media folders, which are also the restore folders;
        // the program is started on it.
        private void StartSecondPhone()
        {
            this.UseSecondPhone();
            Utilities.SaveUserConfigFile(Constants.USERNAME_SECTION, "alice");
            Utilities.SaveUserConfigFile(Constants.PASSWORD_SECTION, "secret");
            foreach (string kind in new[] { "image", "audio", "video" })
            {
                Directory.CreateDirectory(Path.Combine(TestPhone.Dir, kind));
                // The media folder and the restore folder are the same for each kind, stored
                // without the leading '/', so restored files can be counted in one place.
                Utilities.SaveUserConfigFile("[" + kind + " path]", Path.Combine(TestPhone.Dir, kind).TrimStart('/'));
                Utilities.SaveUserConfigFile("[" + kind + " restore path]", Path.Combine(TestPhone.Dir, kind).TrimStart('/'));
            }
            this.main = TestPhone.Start(out this.home);
            this.dialogs = new DialogAnswers();
        }

        private void UseSecondPhone()
        {
            Environment.SetEnvironmentVariable("PHONE_DIR", TestPhone.Dir);
            Utilities.SaveUserConfigFile(Constants.PHONEID_SECTION, "P2");
        }

        // A manual archive run as the home screen starts it; returns when the run and the
        // searches after it are done.
        private void Archive()
        {
            // The private flag is read by reflection, and the loop is pumped until the upload
            // thread has cleared it; the searches that follow a run are then waited for as well.
            FieldInfo running = typeof(frmMain).GetField("isUploadThreadRunning", BindingFlags.NonPublic | BindingFlags.Instance);
            TestPhone.Expect();
            this.main.StartSyncing();
            TestPhone.Pump(() => !(bool)running.GetValue(this.main));
            TestPhone.WaitForSearches(this.main);
        }

        private static List<Contact> PhoneContacts()
        {
            return new OutlookSession().Contacts.Items.Cast<Contact>().ToList();
        }

        // This phone's acknowledgements of each server item (items/USER/ID.ack).
        private Dictionary<string, string[]> Acks()
        {
            // Keyed by the server item's id, the file name without extension. Only lines starting
            // "P2|" are kept, so a count of one means this phone acknowledged the item exactly
            // once.
            return Directory.GetFiles(Path.Combine(this.server.Data, "items"), "*.ack", SearchOption.AllDirectories).ToDictionary(
                f => Path.GetFileNameWithoutExtension(f), f => File.ReadAllLines(f).Where(l => l.StartsWith("P2|")).ToArray());
        }

        // Each server item with its revision.
        private string[] ServerItems()
        {
            // Each item file name is paired with its first rev= line and sorted, so two snapshots
            // are equal only if P2 created or replaced no server item.
            return Directory.GetFiles(Path.Combine(this.server.Data, "items"), "*.txt", SearchOption.AllDirectories)
                .Select(f => Path.GetFileName(f) + " " + File.ReadAllLines(f).First(l => l.StartsWith("rev="))).OrderBy(f => f).ToArray();
        }

        private string ItemFile(Contacts record, string extension)
        {
            // The path of an item's file in alice's server folder, named by the contact's server
            // id.
            return Path.Combine(this.server.Data, "items", "alice", record.contactId + extension);
        }

        /// <summary>
        /// A full restore onto an empty P2, then a second run that must change nothing. Bob's
        /// contact in group 5 must reach alice's phone through the group. The tests expect calendar
        /// type 2 to become an appointment and type 1 a task. The server's lists, notice and build
        /// number must reach the settings file and dialogs once.
        /// </summary>
        [Fact]
        public void RestoreBringsTheServerItemsOntoThePhoneOnce()
        {
            PackedCommon bob = this.Logon("bob", "pw");
            Contacts bert = new Contacts();
            bert.groupId = "5";
            this.UploadContact(bob, bert, "Bert", "+1 555 0199", null);
            PackedCommon p1 = this.Logon("alice", "secret");
            Directory.CreateDirectory(this.phone1);
            // P1's folder is created before Picture saves the red photo into it.
            Contacts ann = this.UploadContact(p1, new Contacts(), "Ann", "+1 555 0101", Picture(Path.Combine(this.phone1, "ann.png"), Color.Red));
            UploadCalendar(p1, 2, "Team meeting", new DateTime(2026, 12, 1, 10, 0, 0));
            UploadCalendar(p1, 1, "Buy milk & eggs", new DateTime(2026, 12, 2, 9, 0, 0));
            Gallery image = new Gallery();
            image.mimeType = "png";
            image.typeID = (int)Constants.typeID.Image;
            image.fileName = "beach.png";
            image.fullPath = Picture(Path.Combine(this.phone1, "beach.png"), Color.Blue);
            p1.typeID = image.typeID;
            Send(null, image.PackedData(p1));
            File.WriteAllText(Path.Combine(this.server.Data, "sendprofiles.txt"), "alice|7|mail|1|0|0|1|1|0|0|0|Office\n");
            File.WriteAllText(Path.Combine(this.server.Data, "tags.txt"), "alice|work\n");
            File.WriteAllText(Path.Combine(this.server.Data, "filesizes.txt"), "200000|300000|400000\n");
            File.WriteAllText(Path.Combine(this.server.Data, "message.txt"), "Maintenance on Sunday");
            // One build above the client's own, so the run offers the newer build.
            File.WriteAllText(Path.Combine(this.server.Data, "version.txt"), (Constants.BUILD_VERSION + 1).ToString());
            // This snapshot is taken before P2 runs, for the comparison after the second run.
            string[] stored = this.ServerItems();

            this.StartSecondPhone();
            this.Archive();

            List<Contact> contacts = PhoneContacts();
            Contact got = Assert.Single(contacts, c => c.FirstName == "Ann");
            Assert.Equal("+1 555 0101", got.MobileTelephoneNumber);
            Assert.Equal(Color.Red.ToArgb(), got.Picture.GetPixel(0, 0).ToArgb());
            Assert.Single(contacts, c => c.FirstName == "Bert");
            Appointment meeting = Assert.Single(new OutlookSession().Appointments.Items.Cast<Appointment>());
            Assert.Equal("Team meeting", meeting.Subject);
            Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0), meeting.Start);
            Assert.Equal("Buy milk & eggs", Assert.Single(new OutlookSession().Tasks.Items.Cast<Task>()).Subject);
            Assert.Equal(File.ReadAllBytes(image.fullPath), File.ReadAllBytes(Path.Combine(this.images, "beach.png")));
            // Acknowledged: no file is left pending and the server holds this phone's local ids.
            Assert.Empty(Directory.GetFiles(Utilities.GetDir(), "*SyncUpdate.xml"));
            Assert.StartsWith("P2|" + got.ItemId + "|", Assert.Single(this.Acks()[ann.contactId.ToString()]));
            // The lists land in the settings file; the message is shown, and the newer build asked
            // about (answered No).
            Assert.Equal("7|mail|1|0|0|1|1|0|0|0|Office|,", Utilities.GetUserConfigFile("[send]"));
            Assert.Equal("5;Family,", Utilities.GetUserConfigFile("[group]"));
            Assert.Equal("work,", Utilities.GetUserConfigFile("[tags]"));
            // The audio size is the second of the three sizes in filesizes.txt.
            Assert.Equal("300000", Utilities.GetFileSize(Constants.BinaryType.AUDIO));
            Assert.Single(this.dialogs.Shown, t => t.Contains("Maintenance on Sunday"));
            Assert.Single(this.dialogs.Shown, t => t.Contains("build " + (Constants.BUILD_VERSION + 1)));

            this.Archive();

            // Nothing comes again, nothing restored goes back up, and neither question is asked again.
            Assert.Equal(2, PhoneContacts().Count);
            Assert.Single(new OutlookSession().Appointments.Items.Cast<Appointment>());
            Assert.Single(new OutlookSession().Tasks.Items.Cast<Task>());
            Assert.Single(Directory.GetFiles(this.images));
            // Every item still has one P2 acknowledgement, so the second run neither fetched again
            // nor acknowledged again.
            Assert.All(this.Acks().Values, lines => Assert.Single(lines));
            Assert.Equal(stored, this.ServerItems());
            // Two dialogs in all, both from the first run.
            Assert.Equal(2, this.dialogs.Shown.Count(t => t.Contains("Maintenance on Sunday") || t.Contains("build ")));
        }

        // Replies of other valid forms: a file sent chunked (no Content-Length) is read to its
        // end, and two groups in one data element each keep their own name.
        [Fact]
        public void RepliesWithoutContentLengthOrWithGroupsInOneElementAreReadWhole()
        {
            // Bytes 0..255 repeating over 10000 bytes; a reader that stopped at the first chunk
            // would return fewer.
            byte[] file = Enumerable.Range(0, 10000).Select(i => (byte)i).ToArray();
            string url = new Uri(Constants.URL_SERVER).GetLeftPart(UriPartial.Authority) + "/chunked/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // The listener answers a single request, on the server's host under a separate path,
            // with chunked encoding and so no Content-Length.
            listener.BeginGetContext(ar =>
            {
                HttpListenerResponse reply = listener.EndGetContext(ar).Response;
                reply.SendChunked = true;
                reply.OutputStream.Write(file, 0, file.Length);
                reply.Close();
            }, null);
            Stream data;
            Assert.True(new ThreadNetwork(null, url, ThreadNetwork.ConnectionType.MARKUP, null, null).BlockingDownload(out data));
            listener.Close();
            // The cast holds because BlockingDownload hands back a MemoryStream here.
            Assert.Equal(file, ((MemoryStream)data).ToArray());

            Utilities.SetGroupList(Utilities.ParseTagXML(new MemoryStream(Encoding.UTF8.GetBytes("<response><status>SUCCESS</status><data><data>" +
                "<arkibgroupid>5</arkibgroupid><groupname>Family</groupname><arkibgroupid>6</arkibgroupid><groupname>Work</groupname></data></data></response>"))));
            // Each id is paired with the name that follows it, so the two groups keep their own
            // names.
            Assert.Equal("5;Family,6;Work,", Utilities.GetUserConfigFile("[group]"));
        }

        /// <summary>
        /// Weekday flags set on P1 must come back as the same DaysOfWeek mask on P2, for two
        /// appointment types and one task type. The Choir entry is also expected to come back with
        /// an interval of 2, and the task as a weekly recurrence.
        /// </summary>
        [Fact]
        public void RestoredRecurrencesKeepEachWeekday()
        {
            PackedCommon p1 = this.Logon("alice", "secret");
            UploadCalendar(p1, 6, "Gym", new DateTime(2026, 12, 7, 7, 0, 0), c => { c.dayMon = 1; c.dayThur = 1; });
            UploadCalendar(p1, 7, "Choir", new DateTime(2026, 12, 8, 19, 0, 0), c => { c.dayTue = 1; c.dayFri = 1; });
            UploadCalendar(p1, 1, "Water plants", new DateTime(2026, 12, 9, 8, 0, 0), c => { c.dayWed = 1; c.daySat = 1; });
            this.StartSecondPhone();
            this.Archive();

            Assert.Equal(DaysOfWeek.Monday | DaysOfWeek.Thursday, PhoneAppointment("Gym").RecurrencePattern.DaysOfWeekMask);
            Recurrence choir = PhoneAppointment("Choir").RecurrencePattern;
            Assert.Equal(DaysOfWeek.Tuesday | DaysOfWeek.Friday, choir.DaysOfWeekMask);
            Assert.Equal(2, choir.Interval);
            Task task = Assert.Single(new OutlookSession().Tasks.Items.Cast<Task>());
            Assert.Equal(RecurrenceType.Weekly, task.RecurrencePattern.RecurrenceType);
            Assert.Equal(DaysOfWeek.Wednesday | DaysOfWeek.Saturday, task.RecurrencePattern.DaysOfWeekMask);
        }

        // A restored appointment, personal or a group member's, that was deleted on the phone since
        // the last search comes again when the server's copy changes; one kept in a conflict
        // ("keep both") is left to archive as an item of its own.
        [Fact]
        public void RestoredAppointmentsDeletedOrKeptOnThePhone()
        {
            PackedCommon bob = this.Logon("bob", "pw");
            UploadCalendar(bob, 2, "Picnic", new DateTime(2026, 12, 5, 12, 0, 0), c => c.groupId = "5");
            PackedCommon p1 = this.Logon("alice", "secret");
            UploadCalendar(p1, 2, "Dentist", new DateTime(2026, 12, 3, 15, 0, 0));
            this.StartSecondPhone();
            this.Archive();

            // Both are deleted on the phone and then revised on the server, so the next run finds
            // changed server copies that the phone no longer holds.
            PhoneAppointment("Dentist").Delete();
            PhoneAppointment("Picnic").Delete();
            this.Revise("Dentist");
            this.Revise("Picnic");
            this.Archive();
            Assert.Equal(new[] { "Dentist", "Picnic" }, new OutlookSession().Appointments.Items.Cast<Appointment>().Select(a => a.Subject).OrderBy(a => a));
            Assert.DoesNotContain(this.dialogs.Shown, t => t.StartsWith("Failed"));

            Appointment dentist = PhoneAppointment("Dentist");
            dentist.Location = "Room 2";
            dentist.Update();
            this.Revise("Dentist");
            // Changed on both sides, so the run asks about a conflict; No is the answer meaning
            // "keep both".
            this.dialogs.ConflictAnswer = DialogResult.No;
            this.Archive();
            Assert.Equal(1, this.dialogs.Conflicts);
            // The kept copy is the only calendar entry still to archive: it carries the phone's
            // item id and calendarID 0, meaning it has no server item yet.
            Calendar kept = Assert.Single(Utilities.CalendarList);
            Assert.Equal(Convert.ToInt64(dentist.ItemId.ToString()), kept.itemID);
            Assert.Equal(0, kept.calendarID);
        }

        /// <summary>
        /// One restored contact through a failed acknowledgement, a conflict answered "keep both",
        /// and a deletion on the server.
        /// </summary>
        [Fact]
        public void AcknowledgementsConflictsAndDeletionsOfARestoredContact()
        {
            PackedCommon p1 = this.Logon("alice", "secret");
            Contacts ann = this.UploadContact(p1, new Contacts(), "Ann", "+1 555 0101", null);
            // The acknowledgement fails: the server cannot write the item's .ack file.
            File.Delete(this.ItemFile(ann, ".ack"));
            // A directory in place of the .ack file makes the server's write fail, so P2 keeps the
            // acknowledgement pending as 0SyncUpdate.xml.
            Directory.CreateDirectory(this.ItemFile(ann, ".ack"));
            this.StartSecondPhone();
            this.Archive();
            Assert.Single(PhoneContacts());
            Assert.True(File.Exists(Path.Combine(Utilities.GetDir(), "0SyncUpdate.xml")));

            // The next run sends it first, so the contact is not brought a second time.
            Directory.Delete(this.ItemFile(ann, ".ack"));
            this.Archive();
            Contact got = Assert.Single(PhoneContacts());
            Assert.False(File.Exists(Path.Combine(Utilities.GetDir(), "0SyncUpdate.xml")));
            Assert.StartsWith("P2|" + got.ItemId + "|", Assert.Single(this.Acks()[ann.contactId.ToString()]));

            // Changed on both sides: the conflict is asked. "Keep both" adds the server's as a new
            // contact, held as archived; the phone's own change is left to archive.
            got.MobileTelephoneNumber = "+1 555 0202";
            got.Update();
            // Logon switches PHONE_DIR and the phone id back to P1 for the upload; the returned
            // session is dropped and the earlier p1 one reused. UseSecondPhone then switches back.
            this.Logon("alice", "secret");
            this.UploadContact(p1, ann, "Ann", "+1 555 0303", null);
            this.UseSecondPhone();
            this.dialogs.ConflictAnswer = DialogResult.No;
            this.Archive();
            Assert.Equal(1, this.dialogs.Conflicts);
            Assert.Equal(new[] { "+1 555 0202", "+1 555 0303" }, PhoneContacts().Select(c => c.MobileTelephoneNumber).OrderBy(n => n));
            // Only the phone's own changed contact remains to archive; the server's copy added by
            // "keep both" is held as archived.
            Assert.Equal(Convert.ToInt64(got.ItemId.ToString()), Assert.Single(Utilities.ContactsList).itemID);

            // Marked deleted on the server: the phone lets the server's copy go and says so.
            File.AppendAllText(this.ItemFile(ann, ".txt"), "deleted=1\n");
            this.Archive();
            Assert.Equal("+1 555 0202", Assert.Single(PhoneContacts()).MobileTelephoneNumber);
            Assert.False(File.Exists(Path.Combine(Utilities.GetDir(), "SyncDeleteContacts.xml")));
            Assert.Contains(this.Acks()[ann.contactId.ToString()], l => l.EndsWith("|deleted"));
        }
    }
}
