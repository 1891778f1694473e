// Stand-in for the phone's Pocket Outlook store (Microsoft.WindowsMobile.PocketOutlook): the session,
// its contact/appointment/task folders, item ids, recurrence patterns and the shared item base.
//
// The items live in record files of the device folder (see DeviceFolder.cs): contacts.txt,
// appointments.txt and tasks.txt. The keys are the property names, e.g.
//
//   Id: 3
//   Subject: Team meeting
//   Start: 2024-05-06 09:00:00
//   End: 2024-05-06 10:00:00
//   Sensitivity: Normal
//   RecurrenceType: Weekly
//   DaysOfWeekMask: Monday, Thursday
//   Interval: 1
//   PatternEndDate: 2024-12-31 00:00:00
//
// Dates are yyyy-MM-dd HH:mm:ss (or yyyy-MM-dd); booleans true/false; enums by name or number.
// An item recurs when it has a RecurrenceType other than NoRecurrence. Adding, updating and
// deleting an item writes the file back at once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using Microsoft.WindowsMobile;

namespace Microsoft.WindowsMobile.PocketOutlook
{
    public class OutlookSession : IDisposable
    {
        private readonly AppointmentFolder appointments = new AppointmentFolder();
        private readonly TaskFolder tasks = new TaskFolder();
        private readonly ContactFolder contacts = new ContactFolder();

        public AppointmentFolder Appointments
        {
            get { return this.appointments; }
        }

        public TaskFolder Tasks
        {
            get { return this.tasks; }
        }

        public ContactFolder Contacts
        {
            get { return this.contacts; }
        }

        public void Dispose()
        {
        }
    }

    public class AppointmentFolder
    {
        private readonly AppointmentCollection items = new AppointmentCollection();

        public AppointmentCollection Items
        {
            get { return this.items; }
        }
    }

    public class TaskFolder
    {
        private readonly TaskCollection items = new TaskCollection();

        public TaskCollection Items
        {
            get { return this.items; }
        }
    }

    public class ContactFolder
    {
        private readonly ContactCollection items = new ContactCollection();

        public ContactCollection Items
        {
            get { return this.items; }
        }
    }

    /// <summary>
    /// The items of one record file; each enumeration reads the file again.
    /// </summary>
    public abstract class PimItemCollection<T> : IEnumerable<T> where T : PimItem
    {
        internal abstract string FileName { get; }

        internal abstract T Create(int id, Record record);

        /// <summary>
        /// Stores a new item (it gets its id here) or saves an item already stored.
        /// </summary>
        public void Add(T item)
        {
            item.Update();
        }

        public IEnumerator<T> GetEnumerator()
        {
            List<T> items = new List<T>();
            foreach (Record record in RecordFile.Load(DeviceFolder.PathOf(this.FileName)).Records)
            {
                items.Add(this.Create(record.Id, record));
            }
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    public class AppointmentCollection : PimItemCollection<Appointment>
    {
        internal override string FileName
        {
            get { return Appointment.File; }
        }

        internal override Appointment Create(int id, Record record)
        {
            return new Appointment(id, record);
        }
    }

    public class TaskCollection : PimItemCollection<Task>
    {
        internal override string FileName
        {
            get { return Task.File; }
        }

        internal override Task Create(int id, Record record)
        {
            return new Task(id, record);
        }
    }

    public class ContactCollection : PimItemCollection<Contact>
    {
        internal override string FileName
        {
            get { return Contact.File; }
        }

        internal override Contact Create(int id, Record record)
        {
            return new Contact(id, record);
        }
    }

    /// <summary>
    /// The number of an item in its record file (its "Id:" line; a task's plus Task.FirstId); 0 for
    /// an item not stored yet.
    /// </summary>
    public class ItemId
    {
        private readonly int value;

        public ItemId(int id)
        {
            this.value = id;
        }

        internal int Value
        {
            get { return this.value; }
        }

        public override string ToString()
        {
            return this.value.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Base of Contact, Appointment and Task: one record of a record file, read and written by
    /// property name.
    /// </summary>
    public abstract class PimItem
    {
        internal Record record;
        internal int id;

        internal PimItem()
        {
            this.record = new Record();
        }

        internal PimItem(int id, Record record)
        {
            this.id = id;
            this.record = record;
        }

        /// <summary>
        /// Loads a stored item; throws when no item has that id.
        /// </summary>
        internal PimItem(ItemId itemId, string fileName)
        {
            Record found = RecordFile.Load(DeviceFolder.PathOf(fileName)).Find(itemId.Value);
            if (found == null)
            {
                throw new ArgumentException("No item " + itemId + " in " + fileName);
            }
            this.id = found.Id;
            this.record = found;
        }

        internal abstract string FileName { get; }

        /// <summary>
        /// Added to the file's Id to make the ItemId, so ids are unique across the store as on a
        /// phone (tasks: Task.FirstId).
        /// </summary>
        internal virtual int IdOffset
        {
            get { return 0; }
        }

        public ItemId ItemId
        {
            get { return new ItemId(this.id > 0 ? this.id + this.IdOffset : 0); }
        }

        /// <summary>
        /// Saves the item; an item not stored yet is added and gets the next free id.
        /// </summary>
        public void Update()
        {
            lock (RecordFile.Sync)
            {
                RecordFile file = RecordFile.Load(DeviceFolder.PathOf(this.FileName));
                int index = this.id > 0 ? file.IndexOf(this.id) : -1;
                if (this.id <= 0)
                {
                    this.id = file.NextId();
                }
                this.record.Id = this.id;
                this.BeforeSave();
                if (index < 0)
                {
                    file.Records.Add(this.record.Copy());
                }
                else
                {
                    file.Records[index] = this.record.Copy();
                }
                file.Save();
            }
        }

        /// <summary>
        /// Removes the item from its file.
        /// </summary>
        public void Delete()
        {
            lock (RecordFile.Sync)
            {
                RecordFile file = RecordFile.Load(DeviceFolder.PathOf(this.FileName));
                int index = file.IndexOf(this.id);
                if (index >= 0)
                {
                    file.Records.RemoveAt(index);
                    file.Save();
                }
                this.id = 0;
            }
        }

        /// <summary>
        /// Called by Update once the item has its id, before the record is written.
        /// </summary>
        internal virtual void BeforeSave()
        {
        }

        internal string GetText([CallerMemberName] string key = null)
        {
            return this.record.Get(key) ?? "";
        }

        internal void SetText(string value, [CallerMemberName] string key = null)
        {
            this.record.Set(key, value);
        }

        internal DateTime GetDate([CallerMemberName] string key = null)
        {
            string text = this.record.Get(key);
            return text == null ? DateTime.MinValue : DeviceFolder.ParseDate(text);
        }

        internal void SetDate(DateTime value, [CallerMemberName] string key = null)
        {
            this.record.Set(key, DeviceFolder.FormatDate(value));
        }

        internal bool GetBool([CallerMemberName] string key = null)
        {
            return ParseBool(this.record.Get(key), false);
        }

        internal void SetBool(bool value, [CallerMemberName] string key = null)
        {
            this.record.Set(key, value ? "true" : "false");
        }

        internal int GetInt([CallerMemberName] string key = null)
        {
            string text = this.record.Get(key);
            return text == null ? 0 : int.Parse(text, CultureInfo.InvariantCulture);
        }

        internal void SetInt(int value, [CallerMemberName] string key = null)
        {
            this.record.Set(key, value.ToString(CultureInfo.InvariantCulture));
        }

        internal static bool ParseBool(string text, bool absent)
        {
            if (text == null)
            {
                return absent;
            }
            text = text.Trim().ToLowerInvariant();
            return text == "true" || text == "yes" || text == "1";
        }

        internal static T ParseEnum<T>(string text, T absent)
        {
            return text == null ? absent : (T)Enum.Parse(typeof(T), text, true);
        }
    }

    /// <summary>
    /// The recurrence of an appointment or task. It reads and writes the owning item's record
    /// (keys RecurrenceType, DaysOfWeekMask, DayOfMonth, MonthOfYear, Interval, NoEndDate,
    /// PatternEndDate, Occurrences), so it is saved with the item.
    /// </summary>
    public class Recurrence
    {
        private readonly PimItem owner;

        internal Recurrence(PimItem owner)
        {
            this.owner = owner;
        }

        public RecurrenceType RecurrenceType
        {
            get { return PimItem.ParseEnum(this.owner.record.Get("RecurrenceType"), RecurrenceType.NoRecurrence); }
            set { this.owner.record.Set("RecurrenceType", value.ToString()); }
        }

        public DaysOfWeek DaysOfWeekMask
        {
            get { return PimItem.ParseEnum(this.owner.record.Get("DaysOfWeekMask"), (DaysOfWeek)0); }
            set { this.owner.record.Set("DaysOfWeekMask", value.ToString()); }
        }

        public int DayOfMonth
        {
            get { return this.owner.GetInt(); }
            set { this.owner.SetInt(value); }
        }

        public Month MonthOfYear
        {
            get { return PimItem.ParseEnum(this.owner.record.Get("MonthOfYear"), (Month)0); }
            set { this.owner.record.Set("MonthOfYear", value.ToString()); }
        }

        /// <summary>
        /// 1 when not stored.
        /// </summary>
        public int Interval
        {
            get { return this.owner.record.Has("Interval") ? this.owner.GetInt() : 1; }
            set { this.owner.SetInt(value); }
        }

        /// <summary>
        /// When not stored: true unless a PatternEndDate is stored.
        /// </summary>
        public bool NoEndDate
        {
            get { return PimItem.ParseBool(this.owner.record.Get("NoEndDate"), !this.owner.record.Has("PatternEndDate")); }
            set { this.owner.SetBool(value); }
        }

        public DateTime PatternEndDate
        {
            get { return this.owner.GetDate(); }
            set { this.owner.SetDate(value); }
        }

        public int Occurrences
        {
            get { return this.owner.GetInt(); }
        }

        internal bool IsSet
        {
            get { return this.RecurrenceType != RecurrenceType.NoRecurrence; }
        }
    }

    public enum RecurrenceType
    {
        NoRecurrence = -1,
        Daily = 0,
        Weekly = 1,
        Monthly = 2,
        Yearly = 5
    }

    [Flags]
    public enum DaysOfWeek
    {
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64
    }

    public enum Month
    {
        January = 1,
        February = 2,
        March = 3,
        April = 4,
        May = 5,
        June = 6,
        July = 7,
        August = 8,
        September = 9,
        October = 10,
        November = 11,
        December = 12
    }

    public enum Sensitivity
    {
        Normal = 0,
        Personal = 1,
        Private = 2,
        Confidential = 3
    }

    /// <summary>
    /// A message sender or recipient: display name and address (a phone number for SMS/MMS).
    /// </summary>
    public class Recipient
    {
        private readonly string name;
        private readonly string address;

        public Recipient(string name, string address)
        {
            this.name = name;
            this.address = address;
        }

        public string Name
        {
            get { return this.name; }
        }

        public string Address
        {
            get { return this.address; }
        }
    }
}
