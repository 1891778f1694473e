using System;
using System.Collections;
using System.IO;
using System.Text;
using Belvizo;
using Xunit;

namespace Belvizo.Tests
{
    // The local database on the SQLite stand-in, the settings file, and the reply parsers.
    public class StorageTests
    {
        private static Stream Reply(string xml)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(xml));
        }

        [Fact]
        public void CallLogIsInsertedFoundMarkedAndSwept()
        {
            TestPhone.Reset();
            Database db = new Database();
            Assert.True(db.CreateDatabase());
            CallLogs call = new CallLogs();
            call.StartDateTime = new DateTime(2026, 12, 1, 10, 15, 0);
            call.EndDateTime = new DateTime(2026, 12, 1, 10, 17, 30);
            Assert.True(db.InsertCallLogs(call));

            CallLogs found = new CallLogs();
            found.StartDateTime = call.StartDateTime;
            Assert.True(db.IsCallLogExist(ref found));
            Assert.True(db.UpdateCallLog(found, "status", 2));
            found = new CallLogs();
            found.StartDateTime = call.StartDateTime;
            Assert.True(db.IsCallLogExist(ref found));
            Assert.Equal(2, found.status);

            db.MarkAllForDelete("CallLog");
            db.DeleteMarkItems("CallLog");
            Assert.False(db.IsCallLogExist(ref found));
            db.CloseCn();
        }

        [Fact]
        public void SettingsRoundTripAndLastLineWins()
        {
            TestPhone.Reset();
            Assert.Equal("", Utilities.GetUserConfigFile("[userid]"));
            Utilities.SaveUserConfigFile("[userid]", "53");
            Utilities.SaveUserConfigFile("[tags]", "work,home,");
            Utilities.SaveUserConfigFile("[userid]", "54");
            Assert.Equal("54", Utilities.GetUserConfigFile("[userid]"));
            Assert.Equal("work,home,", Utilities.GetUserConfigFile("[tags]"));
        }

        [Fact]
        public void SyncItemsParseContactsCalendarAndStopAtBadItem()
        {
            string msg;
            ArrayList items;
            bool ok = Utilities.ParseSyncItems(Reply(
                "<response><status>success</status><description>OK</description><data>" +
                "<contact><contactid>7</contactid><item1><details>12</details></item1>" +
                "<item2><details>John</details></item2></contact>" +
                "<calendar><calendarid>9</calendarid><localid>0</localid><calendartypeid>1</calendartypeid>" +
                "<calendarsubject>Dentist</calendarsubject><startdate>2026-12-03</startdate><starttime>09:00:00</starttime>" +
                "<enddate>2026-12-03</enddate><endtime>10:00:00</endtime></calendar>" +
                "</data></response>"), out msg, out items);
            Assert.True(ok);
            Assert.Equal("OK", msg);
            Assert.Equal(2, items.Count);
            ContactDL contact = (ContactDL)items[0];
            Assert.Equal("7", contact.contactId);
            Assert.Equal("John", contact.itemsContact["item2"]);
            Calendar cal = (Calendar)items[1];
            Assert.Equal(9, cal.calendarID);
            Assert.Equal("Dentist", cal.subject);

            // An item before its contactid aborts the parse; the status read so far is kept.
            ok = Utilities.ParseSyncItems(Reply(
                "<response><status>FAILED</status><description>no session</description><data>" +
                "<contact><item2><details>x</details></item2></contact></data></response>"), out msg, out items);
            Assert.False(ok);
            Assert.Equal("no session", msg);
            Assert.Empty(items);
        }

        [Fact]
        public void TagRepliesGiveTagsGroupsAndLimitsInOrder()
        {
            ArrayList tags = Utilities.ParseTagXML(Reply(
                "<response><status>SUCCESS</status><data><tags><tag><tagword>work</tagword></tag>" +
                "<tag><tagword>home</tagword></tag></tags></data></response>"));
            Assert.Equal(new object[] { "work", "home" }, tags.ToArray());
            ArrayList groups = Utilities.ParseTagXML(Reply(
                "<response><status>SUCCESS</status><data><data><arkibgroupid>5</arkibgroupid>" +
                "<groupname>Family</groupname></data></data></response>"));
            Assert.Equal(new object[] { "5;Family" }, groups.ToArray());
            ArrayList sizes = Utilities.ParseTagXML(Reply(
                "<response><data><image>100</image><audio>200</audio><video>300</video></data></response>"));
            Assert.Equal(new object[] { "100", "200", "300" }, sizes.ToArray());
        }

        [Fact]
        public void CalendarUploadRequestCarriesItsFieldsEncoded()
        {
            TestPhone.Reset();
            Utilities.SaveUserConfigFile("[userid]", "53");
            Calendar cal = new Calendar();
            cal.itemID = 4;
            cal.subject = "Lunch & talk";
            cal.startDateTime = new DateTime(2026, 12, 2, 12, 0, 0);
            cal.endDateTime = new DateTime(2026, 12, 2, 13, 0, 0);
            cal.groupId = "12,,34";
            PackedData.PackedCommon common = new PackedData.PackedCommon();
            common.sessionID = "S1";
            string body = cal.PackedData(common);
            Assert.StartsWith("command=uploadCalendar&mimeType=text/text&localContactID=&localItemID=4&", body);
            Assert.Contains("&userID=53&", body);
            Assert.Contains("&sessionID=S1&", body);
            Assert.Contains("&calendarSubject=Lunch+%26+talk&", body);
            Assert.Contains("&startDate=2026-12-02&startTime=12:00:00&", body);
            Assert.EndsWith("&groupID=12&groupID=34&", body);
        }
    }
}
