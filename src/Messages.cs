/*
 * Holds one message's fields, such as sender, numbers, body, cc and bcc, tags, notes, cell
 * location codes and attachments, together with a running size estimate. The estimate starts at
 * 500; most string setters add the new value's length and the status and cell-code setters add a
 * fixed 4, so setting a property twice counts it twice, while the size setter overwrites the
 * total. Recipient names and attachments sit in lists that the getters return directly. Sorting
 * goes through CompareTo on ItemID, and Compare only tells equal ItemIDs from unequal ones.
 */
using System;
using System.Collections.Generic;

namespace Belvizo
{
    public class Messages : IComparable<Messages>
    {
        private string _ItemId ="";
        private string _senderName="Unknown";
        private string _number="Unknown";
        private string _localContactId;
        private string _recipients="";
        private DateTime _archivedDate;
        private string _recipientsNumber = "";
        private string _data = "";
        private string _date = "";
        private string _time = "";
        /// <summary>
        /// Base estimate: a new message given Body = "Hello" reports 505, and then setting MCC =
        /// "310" gives 509, since cell codes add 4 whatever their length.
        /// </summary>
        private int _size = 500;
        private string _MessagesType = "";
        private string _groupId;
        private string _sendId;
        private string _MsgDirection = "";
        private string _body = "";
        /// <summary>
        /// Objects are stored as given; nothing here checks their type.
        /// </summary>
        private List<Object> _attachment = new List<Object>();
        private DateTime _dateTime;
        /// <summary>
        /// Held as a plain object and not counted in size.
        /// </summary>
        private object _MAPIMessage;
        /// <summary>
        /// Starts at 1; each set adds 4 to size.
        /// </summary>
        private int _status = 1;
        private string _tags = "";
        private string _notes = "";
        private List<String> _recipientAddress = new List<string>();
        private string _cc = "";
        private string _bcc = "";

        public string attachFileName = "";
        /// <summary>
        /// Recipients added through SetRecipients go here, not into _recipientAddress; the string
        /// fields RecipientsNumber, cc and bcc are kept apart from this list.
        /// </summary>
        private List<String> recipientNames = new List<string>();

        /// <summary>
        /// Cell codes default to "0" and are counted only when set, at 4 each.
        /// </summary>
        private string _MCC = "0";
        private string _MNC = "0";
        private string _LAC = "0";
        private string _CellId = "0";
        public String CellId
        {
            get
            {
                return _CellId;
            }

            set
            {
                _CellId = value;
                _size += 4;
            }
        }

        public String LAC
        {
            get
            {
                return _LAC;
            }

            set
            {
                _LAC = value;
                _size += 4;
            }
        }

        public String MNC
        {
            get
            {
                return _MNC;
            }

            set
            {
                _MNC = value;
                _size += 4;
            }
        }

        public String MCC
        {
            get
            {
                return _MCC;
            }

            set
            {
                _MCC = value;
                _size += 4;
            }
        }

        public object MAPIMessage
        {
            get
            {
                return _MAPIMessage;
            }

            set
            {
                _MAPIMessage = value;
            }
        }

        public DateTime dateTime
        {
            get
            {
                return _dateTime;
            }

            set
            {
                _dateTime = value;
            }
        }

        public string sendId
        {
            get
            {
                return _sendId;
            }

            set
            {
                _sendId = value;
            }
        }
        public string groupId
        {
            get
            {
                return _groupId;
            }

            set
            {
                _groupId = value;
            }
        }
        public DateTime archivedDate
        {
            get
            {
                return _archivedDate;
            }

            set
            {
                _archivedDate = value;
                // Counts the length of the date's ToString in the current culture, so the same
                // date can add a different amount under another locale.
                _size += _archivedDate.ToString().Length;
            }
        }

        public string localContactId
        {
            get
            {
                return _localContactId;
            }

            set
            {
                _localContactId = value;
            }
        }
        public string bcc
        {
            get
            {
                return _bcc;
            }

            set
            {
                _bcc = value;
                // A null value throws on .Length after the field has already been assigned, which
                // leaves size unchanged; the other length-counting setters behave the same way.
                _size += _bcc.Length;
            }
        }
        public string cc
        {
            get
            {
                return _cc;
            }

            set
            {
                _cc = value;
                _size += _cc.Length;
            }
        }

        /// <summary>
        /// Returns the internal list itself, so changes made through it alter this message without
        /// updating size.
        /// </summary>
        public List<Object> GetAttachments()
        {
            return _attachment;
        }

        /// <summary>
        /// Attachments never add to size.
        /// </summary>
        public void AddAttachment(Object attachment)
        {
            _attachment.Add(attachment);
        }

        public string Notes
        {
            get
            {
                return _notes;
            }

            set
            {
                _notes = value;
                _size += _notes.Length;
            }
        }

        public string Tags
        {
            get
            {
                return _tags;
            }

            set
            {
                _tags = value;
                _size += _tags.Length;
            }
        }

        public int status
        {
            get
            {
                return _status;
            }

            set
            {
                _status = value;
                _size += 4;
            }
        }

        public string RecipientsNumber
        {
            get
            {
                return _recipientsNumber;
            }

            set
            {
                _recipientsNumber = value;
                _size += _recipientsNumber.Length;
            }
        }

        /// <summary>
        /// Defaults to "Unknown", which was never counted; a set value adds its full length on top
        /// of the current total.
        /// </summary>
        public string Number
        {
            get
            {
                return _number;
            }

            set
            {
                _number = value;
                _size += _number.Length;
            }
        }

        public string Body
        {
            get
            {
                return _body;
            }

            set
            {
                _body = value;
                _size += _body.Length;
            }
        }

        public string MsgDirection
        {
            get
            {
                return _MsgDirection;
            }

            set
            {
                _MsgDirection = value;
                _size += _MsgDirection.Length;
            }
        }

        /// <summary>
        /// Returns the live list filled by SetRecipients, so changes made through it affect this
        /// message.
        /// </summary>
        public List<string> GetRecipients()
        {
            return recipientNames;
        }

        /// <summary>
        /// Appends rather than replaces, so each call adds one more name, duplicates included; size
        /// is not updated.
        /// </summary>
        public void SetRecipients(string recipientName)
        {
            recipientNames.Add(recipientName);
        }

        /// <summary>
        /// Overwrites the whole estimate; later setters keep adding to the new value.
        /// </summary>
        public int size
        {
            get
            {
                return _size;
            }

            set
            {
                _size = value;
            }
        }

        /// <summary>
        /// ItemID does not add to size and is the only field that Compare and CompareTo read; it
        /// must not be null for either of them.
        /// </summary>
        public String ItemID
        {
            get
            {
                return _ItemId;
            }

            set
            {
                _ItemId = value;
            }
        }

        public String senderName
        {
            get
            {
                return _senderName;
            }

            set
            {
                _senderName = value;
                _size += _senderName.Length;
            }
        }

        public String Data
        {
            get
            {
                return _data;
            }

            set
            {
                _data = value;
                _size += _data.Length;
            }
        }

        public String MessageType
        {
            get
            {
                return _MessagesType;
            }

            set
            {
                _MessagesType = value;
                _size += _MessagesType.Length;
            }
        }

        public String MessageTime
        {
            get
            {
                return _time;
            }

            set
            {
                _time = value;
                _size += _time.Length;
            }
        }

        public String MessageDate
        {
            get
            {
                return _date;
            }

            set
            {
                _date = value;
                _size += _date.Length;
            }
        }

        /// <summary>
        /// Casts both arguments to Messages, which throws for any other type, and returns 0 for
        /// equal ItemIDs and 1 for every other pair, so it never reports an order.
        /// </summary>
        public int Compare(object lhs, object rhs)
        {
                Messages l = (Messages)lhs;
                Messages r = (Messages)rhs;
                if (l.ItemID.Equals(r.ItemID))
                    return 0;
                return 1;
        }

        /// <summary>
        /// Uses String.CompareTo, a culture-sensitive comparison of the ItemIDs, so
        /// List&lt;Messages&gt;.Sort orders messages by ItemID; a null rhs or a null ItemID throws.
        /// </summary>
        public int CompareTo(Messages rhs)
        {
           return ItemID.CompareTo(rhs.ItemID);           
        }
    }
}
