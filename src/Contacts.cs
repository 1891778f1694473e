using System;

namespace Belvizo
{
    /// <summary>
    /// Record of one device contact as the archive keeps it: the Outlook item id, the server's
    /// contact id and the checksum last archived. A new record starts selected (status 1), as the
    /// other records do.
    /// </summary>
    public class Contacts
    {
        public long itemID;
        public int size;
        public string name;
        public int status = 1;
        public int checkSum;
        public int contactId;
        public DateTime dateArchived;
        public string groupId;
        public string sendId;
        public bool isPhotoExist;

        public Contacts() { }
    }
}
