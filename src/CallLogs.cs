/*
 * Holds one call-log record and keeps a running byte estimate in _size alongside its fields. Each
 * property setter adds to that estimate: a fixed 4 or 8 for numeric, date and cell fields, the
 * string length for text fields, and the recording file's length read from disk. Nothing ever
 * subtracts, so the total depends on how many times and in what order setters run. Assigning size
 * is the only way to reset it.
 */
using System;
using System.IO;
using System.Data.SqlServerCe;
using Microsoft.Win32;
using Microsoft.WindowsMobile.PocketOutlook;


namespace Belvizo
{
    public class CallLogs
    {
        private int _direction;//int

        private DateTime _startDateTime;
        private DateTime _endDateTime;
        private long _duration;
        /// <summary>
        /// Starts at 0 and only grows through setters, except the size setter, which overwrites it.
        /// </summary>
        private int _size;
        private DateTime _archivedDate;
        private string _groupId;
        private string _sendId;

        /// <summary>
        /// Name and Number keep this "Unknown" default when set to null or empty.
        /// </summary>
        private string _name = "Unknown";
        private string _number = "Unknown";
        private string _note = "";
        

        private int _status = 1;
        private string _Tags = "";
        private string _localContactId="";

        private string _MCC = "0";
        private string _MNC ="0";
        private string _LAC="0";
        private string _CellId="0";


        private string _voiceCallRecordingFileName="";
        public string voiceCallRecordingFileName
        {
            get { return _voiceCallRecordingFileName; }
            set 
            {
                _voiceCallRecordingFileName = value;
                if (!String.IsNullOrEmpty(_voiceCallRecordingFileName))
                {
                    // FileInfo.Length reads the file at set time, so a path to a missing file
                    // throws FileNotFoundException, and in the default unchecked context the int
                    // cast wraps for files over int.MaxValue bytes.
                    FileInfo file = new FileInfo(_voiceCallRecordingFileName);
                    _size += (int)file.Length;
                }
                
            }
        }

        public string CellId
        {
            get { return _CellId; }
            set 
            {
                _CellId = value;
                // Each cell field counts as 4 bytes whatever its text length, and every
                // reassignment adds another 4.
                _size += 4; 
            }
        }

        public string LAC
        {
            get { return _LAC; }
            set
            {
                _LAC = value;
                _size += 4; 
            }
        }

        public string MNC
        {
            get { return _MNC; }
            set 
            {
                _MNC = value;
                _size += 4; 
            }
        }

        public string MCC
        {
            get { return _MCC; }
            set 
            {
                _MCC = value;
                _size += 4; 
            }
        }
        public string sendId
        {
            get { return _sendId; }
            set
            {
                _sendId = value;
                // A null value throws NullReferenceException when .Length is read, as in the other
                // text setters that count length.
                _size += sendId.Length;
            }
        }
        public string groupId
        {
            get { return _groupId; }
            set 
            { 
                _groupId = value;
                _size += _groupId.Length;
            }
        }
        public string localContactId
        {
            get { return _localContactId; }
            set 
            {
                _localContactId = value;
                _size += _localContactId.Length;
            }
        }
        public DateTime archivedDate
        {
            get { return _archivedDate; }
            set 
            {
                _archivedDate = value;
                // Adds the length of the date's current-culture text form, so the count varies
                // with culture settings.
                _size += _archivedDate.ToString().Length;
            }
        }
        public string Tags
        {
            get { return _Tags; }
            set
            { 
                _Tags = value; 
                _size += _Tags.Length;
            }
        }
        public int status
        {
            get { return _status; }
            set
            {
                _status = value;
                _size += 4; 
            }
        }
        public int size
        {
            get { return _size; }
            set 
            {
                // Replaces the accumulated total with value plus 4, so any earlier setter
                // increments are lost; assigning 0 leaves 4.
                _size = value;
                _size += 4;
            }
        }
        public long Duration { 
            get {  return _duration; }
            set 
            {
                _duration = value;
                _size += 8;
            }
        }
        public string Name
        {
            get { return _name; }
            set 
            {
                if (!String.IsNullOrEmpty(value))
                {
                    _name = value;
                }
                
                // Counts whichever name is kept: setting "Bob" adds 3, while setting "" keeps
                // "Unknown" and adds 7.
                _size += _name.Length;
            }

        }
        public string Number
        {
            get { return _number; }
            set 
            {
                if (!String.IsNullOrEmpty(value))
                {
                    _number = value;
                }
                // Same rule as Name: an empty value keeps "Unknown" and still adds its 7
                // characters.
                _size += _number.Length;
            }
        }
        public string Note
        {
            get { return _note; }
            set
            {
                _note = value;
                _size += _note.Length;
            }
        }
        public int CallDirection
        {
            get { return _direction; }
            set 
            {
                _direction = value;
                // Direction is an int yet counts as 8 bytes, like the duration and date fields.
                _size += 8;
            }
        }
        public DateTime StartDateTime
        {
            get { return _startDateTime; }
            set 
            {
                _startDateTime = value;
                _size += 8;
            }
        }
        public DateTime EndDateTime
        {
            get { return _endDateTime; }
            set 
            {
                _endDateTime = value;
                _size += 8;
            }
        }
    }
}
