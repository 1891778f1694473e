using System;
using Belvizo;

namespace PackedData
{
    /// <summary>
    /// Builds the form posts for logging on and off and for the version check. The user name and
    /// password are URL-encoded; ids, dates and the command are sent as they stand.
    /// </summary>
    public static class PackedLogon
    {
        /// <summary>
        /// command is Constants.Login or Constants.FirstTimeLogin. The
        /// server opens a session for the phone named by phoneID.
        /// </summary>
        public static string logon(string command, string userName, string password, PackedCommon common)
        {
            string sMessage = "command=" + command + "&mimeType=text/text" +
                "&userName=" + HttpUtility.UrlEncode(userName) +
                "&password=" + HttpUtility.UrlEncode(password) +
                "&phoneID=" + common.phoneID +
                "&gmtID=" + common.gmtID +
                "&dateCreated=" + common.dateCreated +
                "&timeCreated=" + common.timeCreated;
            // The password is not logged.
            Utilities.Logging("command=" + command + "&userName=" + userName);
            return sMessage;
        }

        public static string logout(PackedCommon common)
        {
            string sMessage = "command=" + Constants.Logout + "&mimeType=text/text" +
                "&userID=" + common.userID +
                "&sessionID=" + common.sessionID +
                "&phoneID=" + common.phoneID;
            Utilities.Logging("command=" + Constants.Logout);
            return sMessage;
        }

        /// <summary>
        /// Asks for the current build number; the reply holds it as &lt;version&gt;. Needs no
        /// session.
        /// </summary>
        public static string checkVersion(PackedCommon common)
        {
            string sMessage = "command=getApplicationVersion&mimeType=text/text" +
                "&userID=" + common.userID +
                "&sessionID=" + common.sessionID +
                "&phoneID=" + common.phoneID +
                "&version=" + Constants.BUILD_VERSION;
            Utilities.Logging("command=getApplicationVersion");
            return sMessage;
        }
    }
}
