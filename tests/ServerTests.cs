using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using Belvizo;
using Microsoft.WindowsMobile.PocketOutlook;
using PackedData;
using Xunit;

namespace Belvizo.Tests
{
    // The backup server stand-in (stubs/Server) on a free port with a fresh data folder, sent the
    // client's own requests (PackedData builders, Calendar and Gallery) through ThreadNetwork and
    // read with the client's own parsers.
    public class ServerTests : IDisposable
    {
        private readonly TestServer server;
        private readonly string data;

        public ServerTests()
        {
            TestPhone.Reset();
            this.server = new TestServer("alice|secret|100000\nbob|pw|3000\n");
            this.data = this.server.Data;
            File.WriteAllText(Path.Combine(this.data, "groups.txt"), "5|Family|alice,bob\n");
        }

        public void Dispose()
        {
            this.server.Dispose();
        }

        private static Stream Copy(Stream reply)
        {
            MemoryStream copy = new MemoryStream();
            reply.CopyTo(copy);
            reply.Close();
            copy.Position = 0;
            return copy;
        }

        private static Stream Post(string body)
        {
            Stream reply;
            Assert.True(new ThreadNetwork(null, Constants.URL_SERVER, ThreadNetwork.ConnectionType.MARKUP, null, body).BlockingUpload(out reply));
            return Copy(reply);
        }

        private static Stream PostParts(NameValueCollection parts)
        {
            Stream reply;
            Assert.True(new ThreadNetwork(null, Constants.URL_SERVER, ThreadNetwork.ConnectionType.MARKUP, parts).BlockingUploadBinary(out reply));
            return Copy(reply);
        }

        // Logs on as the phone named phoneId (the [phoneid] setting) and returns a common part with the session.
        private static PackedCommon Logon(string phoneId, string user, string password)
        {
            Utilities.SaveUserConfigFile(Constants.PHONEID_SECTION, phoneId);
            PackedCommon common = new PackedCommon();
            bool loggedIn = false;
            string sid = "", limit = "", used = "", paid = "";
            Utilities.ParseLoginXML(Post(PackedLogon.logon(Constants.Login, user, password, common)), ref loggedIn, ref sid, ref limit, ref used, ref paid);
            Assert.True(loggedIn);
            Assert.Equal("0", paid);
            common.sessionID = sid;
            return common;
        }

        private static ArrayList Download(string request)
        {
            string msg;
            ArrayList items;
            Assert.True(Utilities.ParseSyncItems(Post(request), out msg, out items));
            return items;
        }

        // Sends an acknowledgement file in the form GenUpdateXML writes it.
        private static void Acknowledge(PackedCommon common, string command, string record)
        {
            string path = Path.Combine(TestPhone.Dir, "ack.xml");
            File.WriteAllText(path, "<data>\n<contact>\n" + record + "\n</contact>\n</data>");
            string errMsg, localId, serverId;
            Assert.True(Utilities.processSyncResp(PostParts(PackedItems.updateItems(common, command, path)), out errMsg, out localId, out serverId));
        }

        private Contacts NewDeviceContact(string firstName)
        {
            Contact contact = new Contact();
            contact.FirstName = firstName;
            contact.MobileTelephoneNumber = "+1 555 0101";
            contact.Birthday = new DateTime(1980, 4, 12);
            OutlookSession session = new OutlookSession();
            session.Contacts.Items.Add(contact);
            session.Dispose();
            Contacts record = new Contacts();
            record.itemID = Convert.ToInt64(contact.ItemId.ToString());
            return record;
        }

        private static string Upload(PackedCommon common, Contacts record)
        {
            Contact device = new Contact(new ItemId((int)record.itemID));
            string errMsg, localId, serverId;
            Assert.True(Utilities.processSyncResp(Post(PackedContacts.uploadContacts(common, device, record)), out errMsg, out localId, out serverId));
            Assert.Equal(record.itemID.ToString(), localId);
            return serverId;
        }

        [Fact]
        public void LoginUploadAndDownloadToAnotherPhone()
        {
            bool loggedIn = false;
            string sid = "", limit = "", used = "", paid = "";
            Utilities.ParseLoginXML(Post(PackedLogon.logon(Constants.Login, "alice", "wrong", new PackedCommon())), ref loggedIn, ref sid, ref limit, ref used, ref paid);
            Assert.False(loggedIn);

            PackedCommon phone1 = Logon("P1", "alice", "secret");
            Contacts record = NewDeviceContact("Ann");
            string contactId = Upload(phone1, record);
            Calendar cal = new Calendar();
            cal.calendarTypeID = 2;
            cal.subject = "Team meeting";
            cal.location = "Room 1";
            cal.categories = "Work & more";
            cal.startDateTime = new DateTime(2026, 12, 1, 10, 0, 0);
            cal.endDateTime = new DateTime(2026, 12, 1, 11, 0, 0);
            cal.repeatUntil = "";
            cal.checkSum = 321;
            phone1.typeID = (int)Constants.typeID.Calendar;
            string errMsg, localId, calendarId;
            Assert.True(Utilities.processSyncResp(Post(cal.PackedData(phone1)), out errMsg, out localId, out calendarId));

            // The phone that uploaded them holds them already; another phone of the user gets them.
            Assert.Empty(Download(PackedContacts.downloadContats(phone1)));
            PackedCommon phone2 = Logon("P2", "alice", "secret");
            ArrayList contacts = Download(PackedContacts.downloadContats(phone2));
            ContactDL item = Assert.IsType<ContactDL>(Assert.Single(contacts));
            Assert.Equal(contactId, item.contactId);
            Assert.Equal("0", item.itemsContact["item1"]);
            Contact copy = new Contact();
            int checksum = 0;
            PackedContacts.ContactLookup(ref copy, ref checksum, item.itemsContact);
            Assert.Equal("Ann", copy.FirstName);
            Assert.Equal("+1 555 0101", copy.MobileTelephoneNumber);
            Assert.Equal(new DateTime(1980, 4, 12), copy.Birthday);
            Assert.Equal(Convert.ToInt32(Utilities.CalcContactCheckSum(new Contact(new ItemId((int)record.itemID)))), checksum);

            Calendar got = Assert.IsType<Calendar>(Assert.Single(Download(cal.downloadCalendar(phone2))));
            Assert.Equal(calendarId, got.calendarID.ToString());
            Assert.Equal("Team meeting", got.subject);
            Assert.Equal("Work & more", HttpUtility.UrlDecode(got.categories));
            Assert.Equal(cal.startDateTime, got.startDateTime);
            Assert.Equal(321, got.checkSum);
        }

        [Fact]
        public void AcknowledgementStopsResendAndDeletionsLastUntilAcknowledged()
        {
            PackedCommon phone1 = Logon("P1", "alice", "secret");
            Contacts record = NewDeviceContact("Ann");
            record.contactId = Convert.ToInt32(Upload(phone1, record));
            PackedCommon phone2 = Logon("P2", "alice", "secret");
            Assert.Single(Download(PackedContacts.downloadContats(phone2)));
            Acknowledge(phone2, Constants.updateContactLocalID, "<contactid>" + record.contactId + "</contactid>\n<item1>77</item1>\n<item64>4242</item64>");
            Assert.Empty(Download(PackedContacts.downloadContats(phone2)));

            // A new version is sent again, with the phone's own local id and checksum.
            Upload(phone1, record);
            ContactDL item = (ContactDL)Assert.Single(Download(PackedContacts.downloadContats(phone2)));
            Assert.Equal("77", item.itemsContact["item1"]);
            Assert.Equal("4242", item.itemsContact["item64"]);
            Acknowledge(phone2, Constants.updateContactLocalID, "<contactid>" + record.contactId + "</contactid>\n<item1>77</item1>\n<item64>4243</item64>");

            // Marked deleted in the data folder: listed for each phone holding it until that phone acknowledges.
            File.AppendAllText(Path.Combine(this.data, "items", "alice", record.contactId + ".txt"), "deleted=1\n");
            Assert.Empty(Download(PackedContacts.downloadContats(phone2)));
            item = (ContactDL)Assert.Single(Download(PackedContacts.downloadDeleteContats(phone2)));
            Assert.Equal("77", item.itemsContact["item1"]);
            Acknowledge(phone2, Constants.updateContactAsDeleted, "<contactid>" + record.contactId + "</contactid>\n<item1>77</item1>\n<item64>0</item64>");
            Assert.Empty(Download(PackedContacts.downloadDeleteContats(phone2)));
            Assert.Single(Download(PackedContacts.downloadDeleteContats(phone1)));
        }

        [Fact]
        public void UploadPastQuotaIsRefusedAndGroupMediaIsServed()
        {
            string big = Path.Combine(TestPhone.Dir, "big.jpg");
            File.WriteAllBytes(big, new byte[5000]);
            string small = Path.Combine(TestPhone.Dir, "small.jpg");
            File.WriteAllBytes(small, new byte[] { 1, 2, 3, 4, 5 });
            Gallery media = new Gallery();
            media.mimeType = "jpg";
            media.typeID = (int)Constants.typeID.Image;
            media.fileName = "big.jpg";
            media.fullPath = big;
            PackedCommon bob = Logon("B1", "bob", "pw");
            bob.typeID = media.typeID;
            string errMsg, localId, serverId;
            Assert.False(Utilities.processSyncResp(PostParts(media.PackedData(bob)), out errMsg, out localId, out serverId));
            Assert.Equal("EXCEED_LIMIT", errMsg);

            // alice shares a small picture with group 5, which bob belongs to.
            PackedCommon alice = Logon("P1", "alice", "secret");
            alice.typeID = media.typeID;
            media.fileName = "small.jpg";
            media.fullPath = small;
            media.groupId = "5";
            Assert.True(Utilities.processSyncResp(PostParts(media.PackedData(alice)), out errMsg, out localId, out serverId));
            Assert.True(Utilities.ParseTagXML(Post(Utilities.prepareRestoreCommand(Constants.getAllUserGroup, bob.sessionID))).Contains("5;Family"));
            Assert.Empty(Download(Utilities.prepareRestoreCommand(Constants.downloadGroupMedias, alice.sessionID)));
            Gallery shared = Assert.IsType<Gallery>(Assert.Single(Download(Utilities.prepareRestoreCommand(Constants.downloadGroupMedias, bob.sessionID))));
            Assert.Equal("small.jpg", shared.fileName);
            Assert.Equal("IMAGE", shared.downloadType);
            Stream file;
            Assert.True(new ThreadNetwork(null, shared.fullPath, ThreadNetwork.ConnectionType.IMAGE, null, null).BlockingDownload(out file));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, ((MemoryStream)file).ToArray());
        }
    }
}
