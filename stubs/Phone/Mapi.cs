// Stand-in for the phone's MAPI message stores (the MAPIdotnet library): the public surface the
// program calls. The stores are folders of the device folder (see DeviceFolder.cs):
//
//   messages/SMS/Inbox.txt, messages/SMS/Sent Items.txt, messages/MMS/Inbox.txt, ...
//
// Each directory under messages/ is a store (its name, e.g. "SMS", is the store's DisplayName and
// ToString()); each *.txt file in it is a folder under the store's root folder (the file name
// without .txt is the folder's DisplayName, e.g. "Sent Items"; ToString() gives it upper-cased).
// Each folder file holds one record per message:
//
//   Id: 1
//   From: John Smith <+15550101>
//   To: Me <+15550100>, Anna <+15550102>
//   Subject: See you at 7
//   Delivered: 2024-05-01 18:30:00
//   Attachments: photo1.jpg, note.txt
//
// "From"/"To" entries are "name <address>" or just an address (names in a To list hold no commas).
// The message text is the Subject. A folder lists its messages newest first until it is sorted.
// Attachment files lie beside the folder file. A message's MessageIdString() is
// "<store>-<folder without spaces>-<Id>", e.g. "SMS-SentItems-2".
// While the program runs, a message appended to a folder file raises the store's MessageEvent
// (fnevObjectCreated) and then NewMessage, once a handler is added or EventNotifyMask is set.
using System;
using Microsoft.WindowsMobile.PocketOutlook;

namespace MAPIdotnet
{
    public class MAPI
    {
        private IMAPIMsgStore[] stores;

        public MAPI()
        {
        }

        /// <summary>
        /// One store per directory under messages/ in the device folder, by name.
        /// </summary>
        public IMAPIMsgStore[] MessageStores
        {
            get
            {
                if (this.stores == null)
                {
                    this.stores = MsgStore.FindAll();
                }
                return this.stores;
            }
        }
    }

    public interface IMAPIProp
    {
        string DisplayName { get; }
    }

    public interface IMAPIMsgStore : IMAPIProp
    {
        IMAPIFolderID RootFolder { get; }

        event MessageEventHandler MessageEvent;

        event NewMessageEventHandler NewMessage;

        EEventMask EventNotifyMask { get; set; }
    }

    public interface IMAPIFolderID
    {
        /// <summary>
        /// The store the folder belongs to.
        /// </summary>
        IMAPIMsgStore Parent { get; }

        IMAPIFolder OpenFolder();
    }

    public interface IMAPIFolder : IMAPIProp
    {
        int NumSubFolders { get; }

        /// <summary>
        /// The number of messages.
        /// </summary>
        int NumSubItems { get; }

        IMAPIFolderID ParentFolder { get; }

        IMAPIFolderID[] GetSubFolders(int count);

        /// <summary>
        /// The next messages from the folder's position, newest first until sorted.
        /// </summary>
        IMAPIMessage[] GetNextMessages(int count);

        /// <summary>
        /// Sorts by delivery time and starts again from the first message.
        /// </summary>
        void SortMessagesByDeliveryTime(TableSortOrder order);
    }

    public interface IMAPIMessageID
    {
        IMAPIFolderID ParentFolder { get; }

        IMAPIMessage OpenMessage();
    }

    public interface IMAPIMessage
    {
        string Subject { get; }

        IMAPIContact Sender { get; }

        IMAPIContact[] Recipients { get; }

        DateTime LocalDeliveryTime { get; }

        /// <summary>
        /// The attachment files named on the "Attachments" line (the message upload sends them).
        /// </summary>
        IMAPIAttachment[] Attachments { get; }

        void PopulateProperties(EMessageProperties properties);

        string MessageIdString();
    }

    public interface IMAPIContact
    {
        Recipient AsPOOM();
    }

    public interface IMAPIAttachment
    {
        string FileName { get; }

        /// <summary>
        /// Copies the attachment file to path.
        /// </summary>
        void SaveToFile(string path);
    }

    [Flags]
    public enum EEventMask
    {
        fnevNewMail = 0x2,
        fnevObjectCreated = 0x4,
        fnevObjectMoved = 0x20
    }

    public enum EMessageFlags
    {
        None = 0
    }

    [Flags]
    public enum EMessageProperties
    {
        DeliveryTime = 0x1,
        Subject = 0x2,
        Sender = 0x4,
        Recipients = 0x8
    }

    public enum TableSortOrder
    {
        TABLE_SORT_ASCEND = 0,
        TABLE_SORT_DESCEND = 1
    }

    public delegate void MessageEventHandler(IMAPIMessageID newMessageID, IMAPIMessageID oldMessageID, EEventMask flags);

    public delegate void NewMessageEventHandler(IMAPIMessageID newMessageID, EMessageFlags flags);
}
