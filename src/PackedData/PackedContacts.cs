using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using Belvizo;
using Microsoft.WindowsMobile.PocketOutlook;

namespace PackedData
{
    /// <summary>
    /// Builds the contact requests and maps the server's itemN values onto Outlook contact fields.
    /// One table serves the upload and the download, so a field goes up and comes back under the
    /// same itemN.
    /// </summary>
    public static class PackedContacts
    {
        /// <summary>
        /// Contact property of each itemN: Fields[i] is item(i + 2). item1 is the device ItemId,
        /// item64 the checksum and item99 the photo URL (downloads only). Birthday and Anniversary
        /// are sent as yyyy-MM-dd.
        /// </summary>
        private static readonly string[] Fields = new string[] {
            "Title", "FirstName", "MiddleName", "LastName", "Nickname", "Suffix",                  // item2-7
            "CompanyName", "Department", "JobTitle", "FileAs", "OfficeLocation", "Manager",        // item8-13
            "AssistantName", "Spouse", "Children", "Categories", "RingTone",                        // item14-18
            "GovernmentId", "AccountName", "CustomerId",                                            // item19-21
            "BusinessTelephoneNumber", "Business2TelephoneNumber", "BusinessFaxNumber",             // item22-24
            "MobileTelephoneNumber", "HomeTelephoneNumber", "Home2TelephoneNumber", "HomeFaxNumber", // item25-28
            "PagerNumber", "CarTelephoneNumber", "CompanyTelephoneNumber", "RadioTelephoneNumber",  // item29-32
            "AssistantTelephoneNumber",                                                             // item33
            "IM1Address", "IM2Address", "IM3Address", "Email1Address", "Email2Address", "Email3Address", // item34-39
            "BusinessAddressStreet", "BusinessAddressCity", "BusinessAddressState", "BusinessAddressPostalCode", "BusinessAddressCountry", // item40-44
            "HomeAddressStreet", "HomeAddressCity", "HomeAddressState", "HomeAddressPostalCode", "HomeAddressCountry",                     // item45-49
            "OtherAddressStreet", "OtherAddressCity", "OtherAddressState", "OtherAddressPostalCode", "OtherAddressCountry",                // item50-54
            "Birthday", "Anniversary"                                                               // item55-56
        };

        public static string downloadContacts(PackedCommon common)
        {
            return DownloadRequest(Constants.downloadContacts, common);
        }

        public static string downloadDeleteContacts(PackedCommon common)
        {
            return DownloadRequest(Constants.downloadContactsMarkedForDeleted, common);
        }

        public static string downloadGroupContacts(PackedCommon common)
        {
            return DownloadRequest(Constants.downloadGroupContacts, common);
        }

        private static string DownloadRequest(string command, PackedCommon common)
        {
            string sMessage = "command=" + command + "&mimeType=text/text&userID=" + common.userID + "&sessionID=" + common.sessionID + "&phoneID=" + common.phoneID;
            Utilities.Logging("command=" + command);
            return sMessage;
        }

        /// <summary>
        /// Sets every field whose itemN the server sent (an absent itemN leaves the field as it
        /// is) and returns the server checksum (item64) in checksum.
        /// </summary>
        public static void ContactLookup(ref Contact contact, ref int checksum, Hashtable itemsContact)
        {
            for (int i = 0; i < Fields.Length; i++)
            {
                object value = itemsContact["item" + (i + 2)];
                if (value == null)
                {
                    continue;
                }
                PropertyInfo property = typeof(Contact).GetProperty(Fields[i]);
                if (property.PropertyType == typeof(DateTime))
                {
                    // An empty or unreadable date leaves the field unchanged.
                    try
                    {
                        property.SetValue(contact, Convert.ToDateTime(value.ToString()), null);
                    }
                    catch { }
                }
                else
                {
                    property.SetValue(contact, value.ToString(), null);
                }
            }
            if (itemsContact["item64"] != null)
            {
                try
                {
                    checksum = Convert.ToInt32(itemsContact["item64"].ToString());
                }
                catch { }
            }
        }

        /// <summary>
        /// The contact's fields as itemN, each URL-encoded, after the ids: localItemID (item1,
        /// the device ItemId), contactID (the server's id, 0 when new) and checksum (item64).
        /// groupID and sendID pairs follow as in Calendar.PackedData.
        /// </summary>
        public static string uploadContacts(PackedCommon common, Contact contact, Contacts record)
        {
            string sMessage = "command=" + Constants.ContactUpload + "&mimeType=text/text" +
                "&localItemID=" + record.itemID +
                "&contactID=" + record.contactId +
                "&userID=" + common.userID +
                "&phoneID=" + common.phoneID +
                "&typeID=" + common.typeID +
                "&gmtID=" + common.gmtID +
                "&sessionID=" + common.sessionID +
                "&dateCreated=" + common.dateCreated +
                "&timeCreated=" + common.timeCreated +
                "&checksum=" + Convert.ToInt32(Utilities.CalcContactCheckSum(contact));
            for (int i = 0; i < Fields.Length; i++)
            {
                object value = typeof(Contact).GetProperty(Fields[i]).GetValue(contact, null);
                string text = value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd") : Convert.ToString(value);
                sMessage += "&item" + (i + 2) + "=" + HttpUtility.UrlEncode(text);
            }
            sMessage += PackedItems.IdPairs("groupID", record.groupId) + PackedItems.IdPairs("sendID", record.sendId);
            Utilities.Logging("command=" + Constants.ContactUpload + "&localItemID=" + record.itemID);
            return sMessage;
        }

        /// <summary>
        /// The contact's photo as the file part contactFile (last), for the contact named by
        /// contactID or by this phone's localItemID.
        /// </summary>
        public static NameValueCollection uploadContactPhoto(PackedCommon common, Contacts record, string photoPath)
        {
            NameValueCollection postData = new NameValueCollection();
            postData["command"] = Constants.ContactPhotoUpload;
            postData["mimeType"] = Path.GetExtension(photoPath).TrimStart('.');
            postData["userID"] = common.userID;
            postData["phoneID"] = common.phoneID;
            postData["typeID"] = common.typeID.ToString();
            postData["gmtID"] = common.gmtID;
            postData["sessionID"] = common.sessionID;
            postData["dateCreated"] = common.dateCreated;
            postData["timeCreated"] = common.timeCreated;
            postData["localItemID"] = record.itemID.ToString();
            postData["contactID"] = record.contactId.ToString();
            postData["contactFile"] = photoPath;
            return postData;
        }
    }
}
