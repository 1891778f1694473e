/*
 * Checks two things: that the sync-reply parser gives up cleanly on a malformed item, and that a
 * calendar entry packs into a form-encoded upload body with the configured user ID and the session
 * ID.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using Belvizo;
using Xunit;

namespace Belvizo.Tests
{
    // The reply parser's error path and the calendar upload request.
    public class StorageTests
    {
        /// <summary>
        /// Gives the parser a UTF-8 byte stream built from inline XML.
        /// </summary>
        private static Stream Reply(string xml)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(xml));
        }

        [Fact]
        public void SyncItemsParseStopsAtAnItemBeforeItsId()
        {
            string msg;
            ArrayList items;
            // An item before its contactid aborts the parse; the status read so far is kept.
            bool ok = Utilities.ParseSyncItems(Reply(
                "<response><status>FAILED</status><description>no session</description><data>" +
                "<contact><item2><details>x</details></item2></contact></data></response>"), out msg, out items);
            Assert.False(ok);
            // The description text is kept along with the status.
            Assert.Equal("no session", msg);
            Assert.Empty(items);
        }

        [Fact]
        public void CalendarUploadRequestCarriesItsFieldsEncoded()
        {
            // The phone state is reset before the userid is saved, so the userID=53 asserted below
            // comes from this test.
            TestPhone.Reset();
            Utilities.SaveUserConfigFile("[userid]", "53");
            Calendar cal = new Calendar();
            cal.itemID = 4;
            cal.subject = "Lunch & talk";
            cal.startDateTime = new DateTime(2026, 12, 2, 12, 0, 0);
            cal.endDateTime = new DateTime(2026, 12, 2, 13, 0, 0);
            // The empty piece between the commas produces no groupID entry, leaving exactly 12 and
            // 34.
            cal.groupId = "12,,34";
            PackedData.PackedCommon common = new PackedData.PackedCommon();
            common.sessionID = "S1";
            string body = cal.PackedData(common);
            Assert.StartsWith("command=uploadCalendar&mimeType=text/text&localContactID=&localItemID=4&", body);
            Assert.Contains("&userID=53&", body);
            Assert.Contains("&sessionID=S1&", body);
            // Spaces become + and the ampersand becomes %26, so the subject cannot split the body.
            Assert.Contains("&calendarSubject=Lunch+%26+talk&", body);
            Assert.Contains("&startDate=2026-12-02&startTime=12:00:00&", body);
            // Every field, the last one included, ends with an ampersand.
            Assert.EndsWith("&groupID=12&groupID=34&", body);
        }
    }
}
