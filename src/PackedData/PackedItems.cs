using System;
using System.Collections.Specialized;
using System.IO;
using Belvizo;

namespace PackedData
{
    /// <summary>
    /// Builds the call log and message uploads and the acknowledgement posts. Call logs go as a
    /// form post (free text URL-encoded); messages and acknowledgements as multipart posts, whose
    /// values travel as they stand.
    /// </summary>
    public static class PackedItems
    {
        /// <summary>
        /// The typeID is taken from the call: 1 missed, 2 received, 3 dialled, 14 dialled failed.
        /// </summary>
        public static string uploadCallLogs(PackedCommon common, CallLogs call)
        {
            int typeID = (int)Constants.typeID.CallsDialled;
            if (call.CallDirection == 0)
            {
                typeID = (int)Constants.typeID.CallsMissed;
            }
            else if (call.CallDirection == 1)
            {
                typeID = (int)Constants.typeID.CallsReceived;
            }
            else if (call.CallDirection == 5)
            {
                typeID = (int)Constants.typeID.CallsDialledfailed;
            }
            string sMessage = "command=" + Constants.CallLogsUpload + "&mimeType=text/text" +
                "&userID=" + common.userID +
                "&phoneID=" + common.phoneID +
                "&typeID=" + typeID +
                "&gmtID=" + common.gmtID +
                "&sessionID=" + common.sessionID +
                "&dateCreated=" + common.dateCreated +
                "&timeCreated=" + common.timeCreated +
                "&name=" + HttpUtility.UrlEncode(call.Name) +
                "&number=" + HttpUtility.UrlEncode(call.Number) +
                "&direction=" + call.CallDirection +
                "&startDate=" + Utilities.FormatDate(call.StartDateTime) +
                "&startTime=" + Utilities.FormatTime(call.StartDateTime) +
                "&endDate=" + Utilities.FormatDate(call.EndDateTime) +
                "&endTime=" + Utilities.FormatTime(call.EndDateTime) +
                "&duration=" + call.Duration +
                "&notes=" + HttpUtility.UrlEncode(call.Note) +
                "&tag=" + HttpUtility.UrlEncode(call.Tags) +
                "&localContactID=" + HttpUtility.UrlEncode(call.localContactId) +
                "&MCC=" + call.MCC +
                "&MNC=" + call.MNC +
                "&LAC=" + call.LAC +
                "&cellID=" + call.CellId +
                "&recordFileName=" + HttpUtility.UrlEncode(Path.GetFileName(call.voiceCallRecordingFileName)) +
                IdPairs("groupID", call.groupId) +
                IdPairs("sendID", call.sendId);
            Utilities.Logging("command=" + Constants.CallLogsUpload + "&number=" + call.Number);
            return sMessage;
        }

        /// <summary>
        /// The typeID is taken from the message: 4 SMS sent, 5 SMS received, 6 MMS sent, 7 MMS
        /// received. Staged attachments (msg.attachFileName, comma-separated names in
        /// &lt;AppDir&gt;\Attachment\) go as attachment parts.
        /// </summary>
        public static NameValueCollection uploadSMS(PackedCommon common, Messages msg)
        {
            bool sent = msg.MsgDirection == "SENT ITEMS";
            int typeID = (int)(sent ? Constants.typeID.SMSSent : Constants.typeID.SMSReceived);
            if (msg.MessageType == "MMS")
            {
                typeID = (int)(sent ? Constants.typeID.MMSSent : Constants.typeID.MMSReceived);
            }
            NameValueCollection postData = new NameValueCollection();
            postData["command"] = Constants.SmsUpload;
            postData["mimeType"] = Constants.MIME_TEXT;
            postData["userID"] = common.userID;
            postData["phoneID"] = common.phoneID;
            postData["typeID"] = typeID.ToString();
            postData["gmtID"] = common.gmtID;
            postData["sessionID"] = common.sessionID;
            postData["dateCreated"] = common.dateCreated;
            postData["timeCreated"] = common.timeCreated;
            postData["itemID"] = msg.ItemID;
            postData["senderName"] = msg.senderName;
            postData["number"] = msg.Number;
            postData["recipients"] = msg.RecipientsNumber;
            postData["cc"] = msg.cc;
            postData["bcc"] = msg.bcc;
            postData["subject"] = msg.Data;
            postData["body"] = msg.Body;
            postData["messageDate"] = msg.MessageDate;
            postData["messageTime"] = msg.MessageTime;
            postData["direction"] = msg.MsgDirection;
            postData["messageType"] = msg.MessageType;
            postData["localContactID"] = msg.localContactId;
            postData["tag"] = msg.Tags;
            postData["notes"] = msg.Notes;
            postData["MCC"] = msg.MCC;
            postData["MNC"] = msg.MNC;
            postData["LAC"] = msg.LAC;
            postData["cellID"] = msg.CellId;
            if (msg.groupId != null)
            {
                postData["groupID"] = msg.groupId;
            }
            if (msg.sendId != null)
            {
                postData["sendID"] = msg.sendId;
            }
            if (!string.IsNullOrEmpty(msg.attachFileName))
            {
                postData["attachmentFileName"] = msg.attachFileName;
            }
            return postData;
        }

        /// <summary>
        /// An acknowledgement (command is one of the update* constants): the XML file written by
        /// GenUpdateXML or PrepareDeleteXMLFiles as the file part itemFile, last.
        /// </summary>
        public static NameValueCollection updateItems(PackedCommon common, string command, string xmlFilePath)
        {
            NameValueCollection postData = new NameValueCollection();
            postData["command"] = command;
            postData["mimeType"] = Constants.MIME_XML;
            postData["userID"] = common.userID;
            postData["phoneID"] = common.phoneID;
            postData["sessionID"] = common.sessionID;
            postData["itemFile"] = xmlFilePath;
            Utilities.Logging("command=" + command);
            return postData;
        }

        /// <summary>
        /// "&amp;KEY=id&amp;" for each non-empty comma-separated id, after one "&amp;", as
        /// Calendar.PackedData sends groupID and sendID; "" when ids is null or empty.
        /// </summary>
        internal static string IdPairs(string key, string ids)
        {
            string sMessage = "";
            if (ids != null && ids.Length > 0)
            {
                sMessage += "&";
                foreach (string sId in ids.Split(','))
                {
                    if (sId.Length > 0)
                    {
                        sMessage += key + "=" + sId + "&";
                    }
                }
            }
            return sMessage;
        }
    }
}
