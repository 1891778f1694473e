/*
 * Holds one calendar entry as plain get/set properties and builds the query-string messages
 * exchanged with a server for calendar download and upload. The three download builders take only
 * the shared user, session and phone identifiers from a PackedData.PackedCommon. PackedData
 * serializes this entry's properties into an uploadCalendar message. Every builder logs its
 * message through HideSession, so only the logged copy has the session value masked.
 * calendarHeaderSize estimates the fixed key overhead of an upload message without any field
 * values.
 */
using System;

namespace Belvizo
{
    class Calendar
    {
        private int _calendarID;

        public int calendarID
        {
            get { return _calendarID; }
            set { _calendarID = value; }
        }

        private string _subject;

        public string subject
        {
            get { return _subject; }
            set { _subject = value; }
        }

        private bool _IsRecurring;

        public bool IsRecurring
        {
            get { return _IsRecurring; }
            set { _IsRecurring = value; }
        }

        private string _location;

        public string location
        {
            get { return _location; }
            set { _location = value; }
        }

        private DateTime _startDateTime;

        public DateTime startDateTime
        {
            get { return _startDateTime; }
            set { _startDateTime = value; }
        }

        private DateTime _endDateTime;

        public DateTime endDateTime
        {
            get { return _endDateTime; }
            set { _endDateTime = value; }
        }

        private bool _alarm;

        public bool alarm
        {
            get { return _alarm; }
            set { _alarm = value; }
        }

        /// <summary>
        /// Starts at 0 and is sent as localItemID by PackedData.
        /// </summary>
        private long _itemID = 0;

        public long itemID
        {
            get { return _itemID; }
            set { _itemID = value; }
        }

        private int _recurringType;

        public int recurringType
        {
            get { return _recurringType; }
            set { _recurringType = value; }
        }

        private int _sensitivity;

        public int sensitivity
        {
            get { return _sensitivity; }
            set { _sensitivity = value; }
        }

        private string _categories;

        public string categories
        {
            get { return _categories; }
            set { _categories = value; }
        }

        
        /// <summary>
        /// Set and read only through its property here.
        /// </summary>
        private int _size;

        public int size
        {
            get { return _size; }
            set { _size = value; }
        }

        /// <summary>
        /// Sent as alarmMinute next to the 0/1 alarm flag.
        /// </summary>
        private int _alarmMin;

        public int alarmMin
        {
            get { return _alarmMin; }
            set { _alarmMin = value; }
        }

        private int _calStatus;

        public int calStatus
        {
            get { return _calStatus; }
            set { _calStatus = value; }
        }

        private int _dayOfMonth;

        public int dayOfMonth
        {
            get { return _dayOfMonth; }
            set { _dayOfMonth = value; }
        }

        private int _monthOfYear;

        public int monthOfYear
        {
            get { return _monthOfYear; }
            set { _monthOfYear = value; }
        }

        /// <summary>
        /// Each weekday flag is an int written into the upload message exactly as stored.
        /// </summary>
        private int _dayMon;

        public int dayMon
        {
            get { return _dayMon; }
            set { _dayMon = value; }
        }

        private int _dayTue;

        public int dayTue
        {
            get { return _dayTue; }
            set { _dayTue = value; }
        }

        private int _dayWed;

        public int dayWed
        {
            get { return _dayWed; }
            set { _dayWed = value; }
        }

        /// <summary>
        /// Sent under the key dayThu, not dayThur, so renaming the property does not change the
        /// wire key.
        /// </summary>
        private int _dayThur;

        public int dayThur
        {
            get { return _dayThur; }
            set { _dayThur = value; }
        }

        private int _dayFri;

        public int dayFri
        {
            get { return _dayFri; }
            set { _dayFri = value; }
        }

        private int _daySat;

        public int daySat
        {
            get { return _daySat; }
            set { _daySat = value; }
        }
 
        private int _daySun;

        public int daySun
        {
            get { return _daySun; }
            set { _daySun = value; }
        }

        private int _checkSum;

        public int checkSum
        {
            get { return _checkSum; }
            set { _checkSum = value; }
        }

        private int _calendarTypeID;

        public int calendarTypeID
        {
            get { return _calendarTypeID; }
            set { _calendarTypeID = value; }
        }

        private string _calendarDetails;

        public string calendarDetails
        {
            get { return _calendarDetails; }
            set { _calendarDetails = value; }
        }

        /// <summary>
        /// Kept as text and written into the upload message unencoded, so it must already be in the
        /// form the receiver expects.
        /// </summary>
        private string _repeatUntil;

        public string repeatUntil
        {
            get { return _repeatUntil; }
            set { _repeatUntil = value; }
        }

        /// <summary>
        /// Starts at 1 and is not written into any message built in this class.
        /// </summary>
        private int _status = 1;

        public int status
        {
            get { return _status; }
            set { _status = value; }
        }

        private string _localContactId;

        public string localContactId
        {
            get { return _localContactId; }
            set { _localContactId = value; }
        }

        private int _iconIndex;

        public int iconIndex
        {
            get { return _iconIndex; }
            set { _iconIndex = value; }
        }

        /// <summary>
        /// Comma-separated list; PackedData turns each non-empty piece into its own groupID pair.
        /// </summary>
        private string _groupId;

        public string groupId
        {
            get { return _groupId; }
            set { _groupId = value; }
        }

        /// <summary>
        /// Comma-separated list expanded by PackedData into repeated sendID pairs, in the same way
        /// as groupId.
        /// </summary>
        private string _sendId;

        public string sendId
        {
            get { return _sendId; }
            set { _sendId = value; }
        }

        private DateTime _archivedDate;

        public DateTime archivedDate
        {
            get { return _archivedDate; }
            set { _archivedDate = value; }
        }

        /// <summary>
        /// Returns message unchanged when the session converts to an empty string; Convert.ToString
        /// gives an empty string for a null object, so a missing session is covered too.
        /// </summary>
        private static string HideSession(string message, object sessionID)
        {
            string sSession = Convert.ToString(sessionID);
            if (sSession == null || sSession.Length == 0)
            {
                return message;
            }
            // Matches the full "sessionID=" plus value that the builders inserted, so for session
            // 42 the text "&sessionID=42&phoneID=" becomes "&sessionID=***&phoneID=".
            return message.Replace("sessionID=" + sSession, "sessionID=***");
        }

        public string downloadCalendar(PackedData.PackedCommon common)
        {
            // The userID, sessionID and phoneID values are concatenated without URL encoding.
            string sMessage = "command=downloadCalendar&mimeType=text/text&userID=" + common.userID + "&sessionID=" + common.sessionID + "&phoneID=" + common.phoneID;
            // Only the logged copy is masked; the returned string still carries the real session
            // value.
            Utilities.Logging(HideSession(sMessage, common.sessionID));
            return sMessage;
        }

        public string downloadDeleteCalendar(PackedData.PackedCommon common)
        {
            // Same layout as downloadCalendar, differing only in the command name.
            string sMessage = "command=downloadCalendarMarkedForDeleted&mimeType=text/text&userID=" + common.userID + "&sessionID=" + common.sessionID + "&phoneID=" + common.phoneID;
            Utilities.Logging(HideSession(sMessage, common.sessionID));
            return sMessage;
        }

        public string downloadGroupCalendar(PackedData.PackedCommon common)
        {
            string sMessage = "command=downloadGroupCalendar&mimeType=text/text&userID=" + common.userID + "&sessionID=" + common.sessionID + "&phoneID=" + common.phoneID;
            Utilities.Logging(HideSession(sMessage, common.sessionID));
            return sMessage;
        }


        /// <summary>
        /// Builds the upload key names with every value empty and returns that length plus a fixed
        /// 50, so no field contents are counted.
        /// </summary>
        public int calendarHeaderSize()
        {
            string sMessage = "command=&mimeType=" +
                "localContactID=" +
                "&localItemID=" +
                "&calendarID=" +
                "&userID=" +
                "&phoneID=" +
                "&typeID=" +
                "&gmtID=" +
                "dateCreated=" +
                "&timeCreated=" +
                "&calendarTypeID=" +
                "&calendarSubject=" +
                "&location=" +
                "&calendarDetails=" +
                "&startDate=" +
                "&startTime=" +
                "&endDate=" +
                "&endTime=" +
                "&repeatUntil=" +
                "&alarm=" +
                "&alarmMinute=" +
                "&dayMon=" +
                "&dayTue=" +
                "&dayWed=" +
                "&dayThu=" +
                "&dayFri=" +
                "&daySat=" +
                "&daySun=" +
                "&dayOfMonth=" +
                "&monthOfYear=" +
                "&category=" +
                "&attendees=" +
                "&calendarStatus=" +
                "&calendarSensitivity=" +
                "&checksum=" + "&";
            // The 50 is a flat allowance added on top of the key-name length.
            return sMessage.Length + 50;
        }
        /// <summary>
        /// Builds the upload message from this entry plus the shared identifiers in packed; the
        /// returned string includes the real session value.
        /// </summary>
        public string PackedData(PackedData.PackedCommon packed)
        {
            // Only subject, location, calendarDetails and categories go through
            // HttpUtility.UrlEncode; the other values are inserted as their default string form.
            // Start and end each become separate date and time fields through Utilities.FormatDate
            // and FormatTime. Convert.ToInt32 turns the alarm flag into 1 or 0.
            string sMessage = "command=uploadCalendar&mimeType=text/text" +
                "&localContactID=" +
                "&localItemID=" + itemID +
                "&calendarID=" + calendarID +
                "&userID=" + packed.userID +
                "&phoneID=" + packed.phoneID +
                "&typeID=" + packed.typeID +
                "&gmtID=" + packed.gmtID +
                "&sessionID=" + packed.sessionID +
                "&dateCreated=" + packed.dateCreated +
                "&timeCreated=" + packed.timeCreated +
                "&calendarTypeID=" + calendarTypeID +
                "&calendarSubject=" + HttpUtility.UrlEncode(subject) +
                "&location=" + HttpUtility.UrlEncode(location) +
                "&calendarDetails=" + HttpUtility.UrlEncode(calendarDetails) +
                "&startDate=" + Utilities.FormatDate(startDateTime) +
                "&startTime=" + Utilities.FormatTime(startDateTime) +
                "&endDate=" + Utilities.FormatDate(endDateTime) +
                "&endTime=" + Utilities.FormatTime(endDateTime) +
                "&repeatUntil=" + repeatUntil +
                "&alarm=" + Convert.ToInt32(alarm) +
                "&alarmMinute=" + alarmMin +
                "&dayMon=" + dayMon +
                "&dayTue=" + dayTue +
                "&dayWed=" + dayWed +
                "&dayThu=" + dayThur +
                "&dayFri=" + dayFri +
                "&daySat=" + daySat +
                "&daySun=" + daySun +
                "&dayOfMonth=" + dayOfMonth +
                "&monthOfYear=" + monthOfYear +
                "&category=" + HttpUtility.UrlEncode(categories) +
                "&attendees=" + "" + //attendees
                "&calendarStatus=" + calStatus +
                "&calendarSensitivity=" + sensitivity +
                "&checksum=" + checkSum;

            string[] sArr = new string[255];

            // Each non-empty comma piece becomes a groupID pair, so groupId "3,,7" appends
            // "&groupID=3&groupID=7&" after the checksum and skips the empty middle piece.
            if (groupId != null && groupId.Length > 0)
            {
                sMessage += "&";
                sArr = groupId.Split(',');
                // Ids are appended without URL encoding, so they are expected not to contain & or
                // =.
                foreach (string sId in sArr)
                {
                    if (sId.Length > 0)
                    {
                        sMessage += "groupID=" + sId + "&";
                    }
                }
            }

            // Same expansion for sendId, giving one sendID pair per non-empty piece; with no
            // groups and sendId "5", the message ends "&checksum=N&sendID=5&".
            if (sendId != null && sendId.Length > 0)
            {
                sMessage += "&";
                sArr = sendId.Split(',');
                foreach (string sId in sArr)
                {
                    if (sId.Length > 0)
                    {
                        sMessage += "sendID=" + sId + "&";
                    }
                }
            }

            // The log receives the masked copy while the caller receives the unmasked message.
            Utilities.Logging(HideSession(sMessage, packed.sessionID));
            return sMessage;
        }


    }
}
