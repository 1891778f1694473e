namespace Belvizo
{
    using System.Collections;
    using System.Data.SqlServerCe;
    using System.Windows.Forms;

    /// <summary>
    /// Shared settings keys, server command names, file-type lists and enums. The bracketed strings
    /// are section keys for stored settings. The plain camel-case strings are values sent as the
    /// "command" field to the server.
    /// </summary>
    internal class Constants
    {
        // Fields
        public const string APPLICATION_NAME = "Privodex";
        /// <summary>
        /// The leading space is part of the value, so this can be appended straight after another
        /// word without adding a separator.
        /// </summary>
        public const string APPLICATION_VERSION = " 1.0.9";
        /// <summary>
        /// Every settings key keeps the "[name]" form, so a new key should follow it.
        /// </summary>
        public const string AUDIO_PATH_SECTION = "[audio path]";
        public const string AUDIO_RESTORE_PATH_SECTION = "[audio restore path]";
        public const string AUDIOFILESIZE = "[audio size]";
        public const string AUTO_BACKUP_LAST_DATE = "[last auto backup date]";
        public const string AUTO_BACKUP_LAST_ITEM = "[last auto backup summary]";
        public const string AUTO_BACKUP_LAST_RUN = "[auto last]";
        public const string AUTOBACKUP_RUN_FLAG = "[backup_run]";
        public const string BACKUP_TYPE = "[backup type]";
        /// <summary>
        /// 0x19 is build number 25.
        /// </summary>
        public const int BUILD_VERSION = 0x19;
        /// <summary>
        /// Extensions are lower case and have no leading dot, so compare them against a lowered
        /// extension with the dot removed.
        /// </summary>
        public static string[] audio_ext = new string[] { "mp3", "wav", "aif", "amr" };
        public const string CALL_AUDIO = "[call log path]";
        public const string CalendarUpload = "uploadCalendar";
        public const string CallLogsUpload = "uploadCallLogs";
        /// <summary>
        /// Starts with a backslash, so it is appended to a folder path, such as
        /// PRIVODEX_CONFIG_FOLDER, rather than used alone.
        /// </summary>
        public const string CONFIG_FILE_NAME = @"\data.dat";
        public const string ContactUpload = "uploadContacts";
        public const string DEBUG_FLAG = "[logging]";
        public const string DEFAULT_OLD_URL_SERVER = "https://mobile.example/belvizo/servlet/mobileServlet";
        public const string DEFAULT_OLD_URL_SERVER_1 = "https://203.0.113.54/belvizo/servlet/mobileServlet";
        public const string DEFAULT_PATH = "My Documents";
        public const string DEFAULT_URL_SERVER = "https://www.mobile.example/app/servlet/mobileServlet";
        /// <summary>
        /// 0xa00000 is 10,485,760 bytes, which is 10 MB.
        /// </summary>
        public const int DEFAULT_FILE_SIZE = 0xa00000;
        public const string downloadCalendar = "downloadCalendar";
        public const string downloadCalendarMarkedForDeleted = "downloadCalendarMarkedForDeleted";
        public const string downloadCallLogs = "downloadCallLogs";
        public const string downloadContacts = "downloadContacts";
        public const string downloadContactsMarkedForDeleted = "downloadContactsMarkedForDeleted";
        public const string downloadGroupCalendar = "downloadGroupCalendar";
        public const string downloadGroupCallLogs = "downloadGroupCallLogs";
        public const string downloadGroupContacts = "downloadGroupContacts";
        public const string downloadGroupMedias = "downloadGroupMedias";
        public const string downloadGroupSMS = "downloadGroupSMS";
        public const string downloadMedias = "downloadMedias";
        public const string downloadSMS = "downloadSMS";
        public const string ContactPhotoUpload = "uploadContactPhoto";
        public const string Registration = "mobileRegister";
        public const string Login = "mobileLogin";
        public const string Logout = "mobileLogout";
        public const string FirstTimeLogin = "mobileFirstLogin";
        public const string getAllUserGroup = "getAllUserGroup";
        public const string getAllUserSendProfile = "getAllUserSendProfile";
        /// <summary>
        /// Mutable static shared by the whole process, unlike the const fields around it.
        /// </summary>
        public static bool firstTimeLogin = false;
        public const string getSystemMessages = "getSystemMessages";
        public const string getUserFileSizeLimit = "getUserFileSizeLimit";
        public const string getUserTag = "getUserTag";
        /// <summary>
        /// Shared table that starts empty. Whatever fills it owns its contents.
        /// </summary>
        public static Hashtable gmtProfile = new Hashtable();
        public static string[] image_ext = new string[] { "jpg", "bmp", "jpeg", "png" };
        public const string IMAGEFILESIZE = "[image size]";
        public const string IMG_PATH_SECTION = "[image path]";
        public const string IMG_RESTORE_PATH_SECTION = "[image restore path]";
        public static bool isLogging = false;
        public const string LANGUAGE_SECTION = "[LANG]";
        public static string languageLocale = "";
        public const string LAST_ARCHIVE = "[last_archive]";
        public const string LISTENER_INSTALLED_DIR = "[Listener Dir]";
        public const string MailUpload = "uploadMails";
        public const int MAX_MSG_COUNTER = 300;
        /// <summary>
        /// The three per-type limits start at DEFAULT_FILE_SIZE (10 MB) and can be changed at run
        /// time, so read them rather than the default.
        /// </summary>
        public static int maxAudioFileSize = DEFAULT_FILE_SIZE;
        public static int maxImageFileSize = DEFAULT_FILE_SIZE;
        public static int maxVideoFileSize = DEFAULT_FILE_SIZE;
        public const string MediaUpload = "uploadMedias";
        public const string MIME_TEXT = "text/text";
        public const string MIME_XML = "text/xml";
        public const string APP_INSTALLED_DIR = "[App Dir]";

        public const string PASSWORD_SECTION = "[password]";
        public const string PHONEID_SECTION = "[phoneid]";
        public const string RECORD_VOICE_CALL = "[voice recording]";
        public const string RESTORE_PATH_SECTION = "[restore path]";

        /// <summary>
        /// Leading backslash, so this is a root-level folder on the device.
        /// </summary>
        public const string PRIVODEX_CONFIG_FOLDER = @"\rsevenShared";

        public const string SCHEDULER_DAY = "[scheduler_day]";
        public const string SCHEDULER_FREQUENCY = "[scheduler_frequency]";
        public const string SCHEDULER_STATUS = "[scheduler_status]";
        public const string SCHEDULER_TIME = "[scheduler_time]";
        public const string SmsUpload = "uploadSMS";
        /// <summary>
        /// Together with OS_VERSION_MINOR and OS_VERSION_BUILD this gives version 5.2, build 0x4d3
        /// (1235).
        /// </summary>
        public const int OS_VERSION_MAJOR = 5;

        public const int OS_VERSION_MINOR = 2;

        public const int OS_VERSION_BUILD = 0x4d3;
        public const string SPEAKER_PHONE_ON_OFF = "[Speaker On]";
        public const string SYSTEM_MSG = "[system message]";
        public const string updateCalendarAsDeleted = "updateCalendarAsDeleted";
        public const string updateCalendarLocalID = "updateCalendarLocalID";
        public const string updateContactAsDeleted = "updateContactAsDeleted";
        public const string updateContactLocalID = "updateContactLocalID";
        public const string updateDownloadedGroupItemStatus = "updateDownloadedGroupItemStatus";
        public const string updateDownloadedItemStatus = "updateDownloadedItemStatus";
        public const string updateGroupCalendarLocalID = "updateGroupCalendarLocalID";
        public const string updateGroupContactLocalID = "updateGroupContactLocalID";
        /// <summary>
        /// Static rather than const, so it can be repointed at run time. It starts equal to
        /// DEFAULT_URL_SERVER.
        /// </summary>
        public static string URL_SERVER = "https://www.mobile.example/app/servlet/mobileServlet";
        public const string URL_PATH_SECTION = "[url]";
        public const string USERGROUP_SECTION = "[group]";
        public const string USERID_SECTION = "[userid]";

        public const string USERNAME_SECTION = "[username]";
        public const string USERSEND_SECTION = "[send]";
        public const string USERTAG_SECTION = "[tags]";

        public static string[] video_ext = new string[] { "3gp", "mp4", "wmv", "avi" };
        public const string VIDEO_PATH_SECTION = "[video path]";
        public const string VIDEO_RESTORE_PATH_SECTION = "[video restore path]";
        public const string VIDEOFILESIZE = "[video size]";
        public const string WIFI_CONNECTED_ONLY = "[Wifi Only]";

        // Nested Types
        public enum BinaryType
        {
            /// <summary>
            /// Members take the implicit values 0 to 3, so IMAGE is also the default value of this
            /// enum.
            /// </summary>
            IMAGE,
            AUDIO,
            VIDEO,
            CALL_LOG_AUDIO
        }

        /// <summary>
        /// NONE is 0, so an unset level reads as NONE.
        /// </summary>
        public enum ErrorLevel
        {
            NONE,
            ERROR,
            WARNING,
            CRITICAL,
            INFORMATION,
            LOGGING
        }

        /// <summary>
        /// Values run from 0 to 3. Gallery.status starts at 1, which is the same value as Checked.
        /// </summary>
        public enum ItemsStatus
        {
            UnChecked,
            Checked,
            Archived,
            Shared
        }

        public enum Logon
        {
            LOGIN,
            LOGOUT
        }

        /// <summary>
        /// EMPTY is 0 and is kept separate from NONE, so an unset value can be told apart from a
        /// chosen "none".
        /// </summary>
        public enum RecordCall
        {
            EMPTY,
            NONE,
            PROMPT_ALWAYS,
            SILENT
        }

        /// <summary>
        /// Mutable value type, so copies of it do not share changes. The int fields default to 0.
        /// </summary>
        public struct SEND_PROFILE_STRUCT
        {
            public string sendid;
            public string userid;
            public string senduid;
            public string sendpwd;
            public string sendaccountid;
            public string sessionid;
            public string serviceid;
            public string servicename;
            public string servicewebsite;
            public string albumName;
            public int image;
            public int video;
            public int audio;
            public int sms;
            public int mail;
            public int contact;
            public int calendar;
            public int calllog;


        }

        public enum CalendarTypeID
        {
            APPOINTMENT = 0,
            TASK = 1
        }

        /// <summary>
        /// ERR_SUCCESS is 0, so a default or unset response reads as success.
        /// </summary>
        public enum ServerResponse
        {
            ERR_SUCCESS,
            ERR_NO_NETWORK,
            ERR_RESPONSE_ERROR,
            ERR_EXCEED_LIMIT
        }

        /// <summary>
        /// LastItems is the final member, and its value 7 equals the number of members before it.
        /// </summary>
        public enum UploadItems
        {
            CallLogs,
            Messages,
            Images,
            Video,
            Audio,
            Contacts,
            Calendar,
            LastItems
        }

        /// <summary>
        /// Values start at 1, so 0 is not a member. An unset int typeID field matches none of them.
        /// </summary>
        public enum typeID
        {
            CallsMissed = 1,
            CallsReceived = 2,
            CallsDialled = 3,
            SMSSent = 4,
            SMSReceived = 5,
            MMSSent = 6,
            MMSReceived = 7,
            EmailsSent = 8,
            EmailsReceived = 9,
            Video = 10,
            Audio = 11,
            Image = 12,
            Calendar = 13,
            CallsDialledfailed = 14,
            Contact = 15
        }
    }
}
