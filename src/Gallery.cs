namespace Belvizo
{
    using System;
    using System.Collections.Specialized;

    /// <summary>
    /// One media file queued for upload, together with the metadata sent with it.
    /// </summary>
    internal class Gallery
    {
        // Fields
        private DateTime _dateTime;
        private int _delete;
        private string _fileName;
        private string _fullpath;
        private string _groupId;
        private string _localContactId;
        private string _mimeType;
        private string _Notes;
        private long _size;
        /// <summary>
        /// Starts at 1, the same value as ItemsStatus.Checked, so a new item counts as checked
        /// until it is set otherwise.
        /// </summary>
        private int _status = 1;
        private string _Tags;
        private int _allItemId;
        private int _imageIndex;
        /// <summary>
        /// Holds no typeID member until it is set, because the members start at 1.
        /// </summary>
        private int _typeID;
        private string _sendId;
        private string _downloadType;

        public string downloadType
        {
            get
            {
                return this._downloadType;
            }
            set
            {
                this._downloadType = value;
            }
        }

        public string sendId
        {
            get
            {
                return this._sendId;
            }
            set
            {
                this._sendId = value;
            }
        }

        // Properties

        public string groupId
        {
            get
            {
                return this._groupId;
            }
            set
            {
                this._groupId = value;
            }
        }

        public string localContactId
        {
            get
            {
                return this._localContactId;
            }
            set
            {
                this._localContactId = value;
            }
        }

        public string Notes
        {
            get
            {
                return this._Notes;
            }
            set
            {
                this._Notes = value;
            }
        }

        public string Tags
        {
            get
            {
                return this._Tags;
            }
            set
            {
                this._Tags = value;
            }
        }

        public int allItemId
        {
            get
            {
                return this._allItemId;
            }
            set
            {
                this._allItemId = value;
            }
        }

        public int typeID
        {
            get
            {
                return this._typeID;
            }
            set
            {
                this._typeID = value;
            }
        }

        public string fileName
        {
            get
            {
                return this._fileName;
            }
            set
            {
                this._fileName = value;
            }
        }

        public string mimeType
        {
            get
            {
                return this._mimeType;
            }
            set
            {
                this._mimeType = value;
            }
        }

        public int status
        {
            get
            {
                return this._status;
            }
            set
            {
                this._status = value;
            }
        }

        public DateTime CreatedDate
        {
            get
            {
                return this._dateTime;
            }
            set
            {
                this._dateTime = value;
            }
        }

        public int delete
        {
            get
            {
                return this._delete;
            }
            set
            {
                this._delete = value;
            }
        }

        public long size
        {
            get
            {
                return this._size;
            }
            set
            {
                this._size = value;
            }
        }

        public string fullPath
        {
            get
            {
                return this._fullpath;
            }
            set
            {
                this._fullpath = value;
            }
        }

        // Methods
        public NameValueCollection PackedData(PackedData.PackedCommon common)
        {
            // Builds the form fields for the media upload command. Fields common to every upload
            // come from common, and item-specific fields come from this object.
            NameValueCollection postData = new NameValueCollection();
            postData["command"] = Constants.MediaUpload;
            postData["mimeType"] = this.mimeType;
            postData["userID"] = common.userID;
            postData["phoneID"] = common.phoneID;
            // The typeID sent is common.typeID, not this item's typeID property.
            postData["typeID"] = common.typeID.ToString();
            postData["gmtID"] = common.gmtID;
            postData["sessionID"] = common.sessionID;
            postData["dateCreated"] = common.dateCreated;
            postData["timeCreated"] = common.timeCreated;
            postData["localContactID"] = this.localContactId;

            postData["tag"] = this.Tags;
            postData["notes"] = this.Notes;

            // Hashes the file at fullPath, so that file must exist and be readable when the
            // package is built.
            postData["md5"] = Utilities.GetMD5HashFromFile(this.fullPath);

            // groupID and sendID are left out entirely when they are null. Empty strings are still
            // sent.
            if (this.groupId != null)
            {
                postData["groupID"] = this.groupId;
            }
            if (this.sendId != null)
            {
                postData["sendID"] = this.sendId;
            }
            postData["fileName"] = this.fileName;
            // This holds the local file path, not the file bytes. Whatever sends the collection
            // has to read the file from here.
            postData["mediaFile"] = this.fullPath;
             

            String s = "\r\n";

            foreach (string k in postData.Keys)
            {
                s += k + "=";
                s += postData.Get(k) + "\r\n";
            }

            // Returns only the collection. The text built above is not returned.
            return postData;
        }
    }

    

}
