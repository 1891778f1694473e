// Stand-in for the phone's Pocket Outlook appointments and tasks, kept in the device folder's
// appointments.txt and tasks.txt (format: PocketOutlook.cs and DeviceFolder.cs). The record keys
// are the property names below.
using System;
using Microsoft.WindowsMobile;

namespace Microsoft.WindowsMobile.PocketOutlook
{
    public class Appointment : PimItem
    {
        internal const string File = "appointments.txt";

        public Appointment()
        {
        }

        /// <summary>
        /// Loads the stored appointment with that id; throws when there is none.
        /// </summary>
        public Appointment(ItemId itemId)
            : base(itemId, File)
        {
        }

        internal Appointment(int id, Record record)
            : base(id, record)
        {
        }

        internal override string FileName
        {
            get { return File; }
        }

        public string Subject
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string Location
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string Categories
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string Body
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public DateTime Start
        {
            get { return this.GetDate(); }
            set { this.SetDate(value); }
        }

        public DateTime End
        {
            get { return this.GetDate(); }
            set { this.SetDate(value); }
        }

        public Recurrence RecurrencePattern
        {
            get { return new Recurrence(this); }
        }

        public bool IsRecurring
        {
            get { return this.RecurrencePattern.IsSet; }
        }

        public bool ReminderSet
        {
            get { return this.GetBool(); }
            set { this.SetBool(value); }
        }

        public int ReminderMinutesBeforeStart
        {
            get { return this.GetInt(); }
            set { this.SetInt(value); }
        }

        public Sensitivity Sensitivity
        {
            get { return ParseEnum(this.record.Get("Sensitivity"), Sensitivity.Normal); }
            set { this.SetText(value.ToString()); }
        }
    }

    public class Task : PimItem
    {
        internal const string File = "tasks.txt";

        /// <summary>
        /// A task's ItemId is its Id in tasks.txt plus this, apart from the appointments' ids.
        /// </summary>
        internal const int FirstId = 1000000;

        public Task()
        {
        }

        /// <summary>
        /// Loads the stored task with that id; throws when there is none.
        /// </summary>
        public Task(ItemId itemId)
            : base(new ItemId(itemId.Value - FirstId), File)
        {
        }

        internal Task(int id, Record record)
            : base(id, record)
        {
        }

        internal override int IdOffset
        {
            get { return FirstId; }
        }

        internal override string FileName
        {
            get { return File; }
        }

        public string Subject
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string Categories
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string Body
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public DateTime StartDate
        {
            get { return this.GetDate(); }
            set { this.SetDate(value); }
        }

        public DateTime DueDate
        {
            get { return this.GetDate(); }
            set { this.SetDate(value); }
        }

        public Sensitivity Sensitivity
        {
            get { return ParseEnum(this.record.Get("Sensitivity"), Sensitivity.Normal); }
            set { this.SetText(value.ToString()); }
        }

        public Recurrence RecurrencePattern
        {
            get { return new Recurrence(this); }
        }

        public bool IsRecurring
        {
            get { return this.RecurrencePattern.IsSet; }
        }

        /// <summary>
        /// This stub has only a getter, unlike Pocket Outlook's Task.ReminderSet, which can also be
        /// set.
        /// </summary>
        public bool ReminderSet
        {
            get { return this.GetBool(); }
        }

        /// <summary>
        /// This stub has only a getter, unlike Pocket Outlook's Task.Complete, which can also be
        /// set.
        /// </summary>
        public bool Complete
        {
            get { return this.GetBool(); }
        }
    }
}
