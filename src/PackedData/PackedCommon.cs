using System;
using Belvizo;

namespace PackedData
{
    /// <summary>
    /// The fields every request carries: who sends it (user and phone), the phone's time zone and
    /// when the request was made. The caller sets the session id, and the type id where the
    /// request names a kind of item.
    /// </summary>
    public class PackedCommon
    {
        private string _sessionID = "";
        private int _typeID;
        private string _userID;
        private string _phoneID;
        private string _gmtID;
        private string _dateCreated;
        private string _timeCreated;

        public PackedCommon()
        {
            DateTime now = DateTime.Now;
            _userID = Utilities.GetUserId();
            _phoneID = Utilities.GetPhoneId();
            if (_phoneID.Length == 0)
            {
                _phoneID = Utilities.GetPhoneUniqueID();
            }
            _gmtID = Utilities.GetGmtId().ToString();
            _dateCreated = now.ToString("yyyy-MM-dd");
            _timeCreated = now.ToString("HH:mm:ss");
        }

        public string sessionID
        {
            get { return _sessionID; }
            set { _sessionID = value; }
        }

        public int typeID
        {
            get { return _typeID; }
            set { _typeID = value; }
        }

        public string userID
        {
            get { return _userID; }
        }

        public string phoneID
        {
            get { return _phoneID; }
        }

        public string gmtID
        {
            get { return _gmtID; }
        }

        public string dateCreated
        {
            get { return _dateCreated; }
        }

        public string timeCreated
        {
            get { return _timeCreated; }
        }
    }
}
