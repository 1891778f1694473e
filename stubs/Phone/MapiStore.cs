// Stand-in for the phone's MAPI message stores: the stores, folders, messages, contacts and
// attachments behind the MAPIdotnet interfaces, read from the device folder's messages/ directory
// (format: Mapi.cs and DeviceFolder.cs), and the store events raised when a folder file gains a
// message while the program runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.WindowsMobile;
using Microsoft.WindowsMobile.PocketOutlook;

namespace MAPIdotnet
{
    internal class MsgStore : IMAPIMsgStore
    {
        private readonly string name;
        private readonly object watchLock = new object();
        private FileSystemWatcher watcher;
        private Dictionary<string, HashSet<int>> known;
        private EEventMask mask;
        private MessageEventHandler messageEvent;
        private NewMessageEventHandler newMessage;

        private MsgStore(string name)
        {
            this.name = name;
        }

        internal static IMAPIMsgStore[] FindAll()
        {
            string dir = DeviceFolder.PathOf("messages");
            List<IMAPIMsgStore> stores = new List<IMAPIMsgStore>();
            if (Directory.Exists(dir))
            {
                string[] names = Directory.GetDirectories(dir);
                Array.Sort(names, StringComparer.OrdinalIgnoreCase);
                foreach (string path in names)
                {
                    stores.Add(new MsgStore(Path.GetFileName(path)));
                }
            }
            return stores.ToArray();
        }

        internal string Dir
        {
            get { return Path.Combine(DeviceFolder.PathOf("messages"), this.name); }
        }

        internal string FolderPath(string folder)
        {
            return Path.Combine(this.Dir, folder + ".txt");
        }

        /// <summary>
        /// The folder files' names without .txt, by name.
        /// </summary>
        internal string[] FolderNames()
        {
            string[] files = Directory.Exists(this.Dir) ? Directory.GetFiles(this.Dir, "*.txt") : new string[0];
            for (int i = 0; i < files.Length; i++)
            {
                files[i] = Path.GetFileNameWithoutExtension(files[i]);
            }
            Array.Sort(files, StringComparer.OrdinalIgnoreCase);
            return files;
        }

        public string DisplayName
        {
            get { return this.name; }
        }

        public override string ToString()
        {
            return this.name;
        }

        public IMAPIFolderID RootFolder
        {
            get { return new FolderId(this, null); }
        }

        public EEventMask EventNotifyMask
        {
            get { return this.mask; }
            set
            {
                this.mask = value;
                this.StartWatching();
            }
        }

        public event MessageEventHandler MessageEvent
        {
            add
            {
                this.messageEvent += value;
                this.StartWatching();
            }
            remove { this.messageEvent -= value; }
        }

        public event NewMessageEventHandler NewMessage
        {
            add
            {
                this.newMessage += value;
                this.StartWatching();
            }
            remove { this.newMessage -= value; }
        }

        /// <summary>
        /// Notes the ids in every folder file and watches the store's directory for changes.
        /// </summary>
        private void StartWatching()
        {
            lock (this.watchLock)
            {
                if (this.watcher != null || !Directory.Exists(this.Dir))
                {
                    return;
                }
                this.known = new Dictionary<string, HashSet<int>>(StringComparer.OrdinalIgnoreCase);
                foreach (string folder in this.FolderNames())
                {
                    this.known[folder] = Ids(RecordFile.Load(this.FolderPath(folder)));
                }
                this.watcher = new FileSystemWatcher(this.Dir, "*.txt");
                this.watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size;
                this.watcher.Changed += this.OnFolderFileChanged;
                this.watcher.Created += this.OnFolderFileChanged;
                this.watcher.Renamed += this.OnFolderFileChanged;
                this.watcher.EnableRaisingEvents = true;
            }
        }

        private static HashSet<int> Ids(RecordFile file)
        {
            HashSet<int> ids = new HashSet<int>();
            foreach (Record record in file.Records)
            {
                ids.Add(record.Id);
            }
            return ids;
        }

        /// <summary>
        /// Reads the changed folder file again; each id not there before is a new message.
        /// </summary>
        private void OnFolderFileChanged(object sender, FileSystemEventArgs e)
        {
            string folder = Path.GetFileNameWithoutExtension(e.Name);
            List<int> added = new List<int>();
            lock (this.watchLock)
            {
                // Lets the writer finish before the file is read.
                Thread.Sleep(100);
                RecordFile file = null;
                for (int attempt = 0; file == null; attempt++)
                {
                    try
                    {
                        file = RecordFile.Load(this.FolderPath(folder));
                    }
                    catch (IOException)
                    {
                        if (attempt >= 10)
                        {
                            return;
                        }
                        Thread.Sleep(100);
                    }
                }
                HashSet<int> before;
                if (!this.known.TryGetValue(folder, out before))
                {
                    before = new HashSet<int>();
                }
                foreach (Record record in file.Records)
                {
                    if (!before.Contains(record.Id))
                    {
                        added.Add(record.Id);
                    }
                }
                this.known[folder] = Ids(file);
            }
            foreach (int id in added)
            {
                MessageId messageId = new MessageId(this, folder, id);
                MessageEventHandler created = this.messageEvent;
                if (created != null)
                {
                    created(messageId, null, EEventMask.fnevObjectCreated);
                }
                NewMessageEventHandler arrived = this.newMessage;
                if (arrived != null)
                {
                    arrived(messageId, EMessageFlags.None);
                }
            }
        }
    }

    /// <summary>
    /// A folder of a store; a null folder name is the store's root folder.
    /// </summary>
    internal class FolderId : IMAPIFolderID
    {
        internal readonly MsgStore Store;
        internal readonly string Name;

        internal FolderId(MsgStore store, string name)
        {
            this.Store = store;
            this.Name = name;
        }

        public IMAPIMsgStore Parent
        {
            get { return this.Store; }
        }

        public IMAPIFolder OpenFolder()
        {
            return new Folder(this);
        }

        public override string ToString()
        {
            return this.Name ?? "";
        }
    }

    internal class Folder : IMAPIFolder
    {
        private readonly FolderId id;
        private readonly List<Message> messages = new List<Message>();
        private int position;

        /// <summary>
        /// Reads the folder file; messages come newest first (by Delivered, later in the file
        /// first when equal).
        /// </summary>
        internal Folder(FolderId id)
        {
            this.id = id;
            if (id.Name != null)
            {
                foreach (Record record in RecordFile.Load(id.Store.FolderPath(id.Name)).Records)
                {
                    this.messages.Add(new Message(new MessageId(id.Store, id.Name, record.Id), record));
                }
                this.Sort(TableSortOrder.TABLE_SORT_DESCEND);
            }
        }

        public string DisplayName
        {
            get { return this.id.Name ?? ""; }
        }

        public override string ToString()
        {
            return this.DisplayName.ToUpper();
        }

        public int NumSubFolders
        {
            // Only the root folder reports subfolders here, one per folder file, and every other
            // folder reports none; MAPI folders can hold subfolders of their own, which this stub
            // never shows.
            get { return this.id.Name == null ? this.id.Store.FolderNames().Length : 0; }
        }

        public int NumSubItems
        {
            get { return this.messages.Count; }
        }

        /// <summary>
        /// The root folder for a folder; the root folder is its own parent.
        /// </summary>
        public IMAPIFolderID ParentFolder
        {
            get { return new FolderId(this.id.Store, null); }
        }

        public IMAPIFolderID[] GetSubFolders(int count)
        {
            List<IMAPIFolderID> folders = new List<IMAPIFolderID>();
            if (this.id.Name == null)
            {
                foreach (string name in this.id.Store.FolderNames())
                {
                    if (folders.Count < count)
                    {
                        folders.Add(new FolderId(this.id.Store, name));
                    }
                }
            }
            return folders.ToArray();
        }

        public IMAPIMessage[] GetNextMessages(int count)
        {
            int n = Math.Max(0, Math.Min(count, this.messages.Count - this.position));
            IMAPIMessage[] next = this.messages.GetRange(this.position, n).ToArray();
            this.position += n;
            return next;
        }

        public void SortMessagesByDeliveryTime(TableSortOrder order)
        {
            this.Sort(order);
        }

        private void Sort(TableSortOrder order)
        {
            List<Message> inFileOrder = new List<Message>(this.messages);
            this.messages.Sort(delegate(Message a, Message b)
            {
                int result = a.LocalDeliveryTime.CompareTo(b.LocalDeliveryTime);
                if (result == 0)
                {
                    result = inFileOrder.IndexOf(a).CompareTo(inFileOrder.IndexOf(b));
                }
                return order == TableSortOrder.TABLE_SORT_DESCEND ? -result : result;
            });
            this.position = 0;
        }
    }

    internal class MessageId : IMAPIMessageID
    {
        private readonly MsgStore store;
        private readonly string folder;
        internal readonly int Id;

        internal MessageId(MsgStore store, string folder, int id)
        {
            this.store = store;
            this.folder = folder;
            this.Id = id;
        }

        public IMAPIFolderID ParentFolder
        {
            get { return new FolderId(this.store, this.folder); }
        }

        /// <summary>
        /// Reads the message from its folder file; throws when it is no longer there.
        /// </summary>
        public IMAPIMessage OpenMessage()
        {
            Record record = RecordFile.Load(this.store.FolderPath(this.folder)).Find(this.Id);
            if (record == null)
            {
                throw new ArgumentException("No message " + this.ToString());
            }
            return new Message(this, record);
        }

        internal MsgStore Store
        {
            get { return this.store; }
        }

        public override string ToString()
        {
            return this.store.DisplayName + "-" + this.folder.Replace(" ", "") + "-" + this.Id;
        }
    }

    internal class Message : IMAPIMessage
    {
        private readonly MessageId id;
        private readonly Record record;

        internal Message(MessageId id, Record record)
        {
            this.id = id;
            this.record = record;
        }

        public string Subject
        {
            get { return this.record.Get("Subject") ?? ""; }
        }

        /// <summary>
        /// Null when there is no From line.
        /// </summary>
        public IMAPIContact Sender
        {
            get
            {
                return MapiContact.Parse(this.record.Get("From"));
            }
        }

        public IMAPIContact[] Recipients
        {
            get { return MapiContact.ParseList(this.record.Get("To")); }
        }

        /// <summary>
        /// DateTime.MinValue when there is no Delivered line.
        /// </summary>
        public DateTime LocalDeliveryTime
        {
            get
            {
                string text = this.record.Get("Delivered");
                return text == null ? DateTime.MinValue : DeviceFolder.ParseDate(text);
            }
        }

        public IMAPIAttachment[] Attachments
        {
            get
            {
                List<IMAPIAttachment> attachments = new List<IMAPIAttachment>();
                string text = this.record.Get("Attachments");
                if (text != null)
                {
                    foreach (string name in text.Split(','))
                    {
                        if (name.Trim().Length > 0)
                        {
                            attachments.Add(new MapiAttachment(name.Trim(), Path.Combine(this.id.Store.Dir, name.Trim())));
                        }
                    }
                }
                return attachments.ToArray();
            }
        }

        /// <summary>
        /// Everything is read from the file already.
        /// </summary>
        public void PopulateProperties(EMessageProperties properties)
        {
        }

        public string MessageIdString()
        {
            return this.id.ToString();
        }
    }

    internal class MapiContact : IMAPIContact
    {
        private readonly string name;
        private readonly string address;

        private MapiContact(string name, string address)
        {
            this.name = name;
            this.address = address;
        }

        /// <summary>
        /// Reads one "name &lt;address&gt;" or bare address (which is also the name); null for none.
        /// </summary>
        internal static IMAPIContact Parse(string text)
        {
            text = (text ?? "").Trim();
            int open = text.IndexOf('<');
            int close = text.LastIndexOf('>');
            if (open >= 0 && close > open)
            {
                string name = text.Substring(0, open).Trim();
                string address = text.Substring(open + 1, close - open - 1).Trim();
                return new MapiContact(name.Length > 0 ? name : address, address);
            }
            return text.Length > 0 ? new MapiContact(text, text) : null;
        }

        /// <summary>
        /// Reads "name &lt;address&gt;, address, ..."; a bare address is also the name. Names in a
        /// list must not hold commas.
        /// </summary>
        internal static IMAPIContact[] ParseList(string text)
        {
            List<IMAPIContact> contacts = new List<IMAPIContact>();
            int i = 0;
            while (text != null && i < text.Length)
            {
                int comma = text.IndexOf(',', i);
                int open = text.IndexOf('<', i);
                int close = open < 0 ? -1 : text.IndexOf('>', open);
                string name;
                string address;
                if (open >= 0 && close > open && (comma < 0 || open < comma))
                {
                    name = text.Substring(i, open - i).Trim();
                    address = text.Substring(open + 1, close - open - 1).Trim();
                    comma = text.IndexOf(',', close);
                }
                else
                {
                    address = (comma < 0 ? text.Substring(i) : text.Substring(i, comma - i)).Trim();
                    name = "";
                }
                if (address.Length > 0 || name.Length > 0)
                {
                    contacts.Add(new MapiContact(name.Length > 0 ? name : address, address));
                }
                i = comma < 0 ? text.Length : comma + 1;
            }
            return contacts.ToArray();
        }

        public Recipient AsPOOM()
        {
            return new Recipient(this.name, this.address);
        }

        public override string ToString()
        {
            return this.name == this.address ? this.address : this.name + " <" + this.address + ">";
        }
    }

    internal class MapiAttachment : IMAPIAttachment
    {
        private readonly string fileName;
        private readonly string path;

        internal MapiAttachment(string fileName, string path)
        {
            this.fileName = fileName;
            this.path = path;
        }

        public string FileName
        {
            get { return this.fileName; }
        }

        public void SaveToFile(string path)
        {
            File.Copy(this.path, path, true);
        }
    }
}
