/*
 * Keeps calendar data in step between Pocket Outlook items on the device and the application's
 * stored Calendar records. GetAllCalendar clears the list view and the shared
 * Utilities.CalendarList, then runs PopulateCalendarThread either inline or on a worker thread.
 * That scan reads every appointment and then every task, and compares each item's checksum with
 * its stored row. New or changed items become Calendar records through CopyCalendarItems and are
 * passed to UpdateCalendarUI on the form's thread, which lists them and adds up the selected
 * sizes. AssignAppointmentItems works in the other direction: it writes a received Calendar record
 * into an Appointment using the same calendarTypeID codes that CopyCalendarItems produces.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Resources;
using System.Data;
using Belvizo.device;
using Belvizo.Rangkaian.network;
using Belvizo.Interfaces;
using System.Text;
using Microsoft.WindowsMobile;
using Microsoft.WindowsMobile.Status;
using Microsoft.WindowsCE.Forms;
using System.Globalization;
using System.Threading;
using Microsoft.WindowsMobile.PocketOutlook;


namespace Belvizo
{
    public partial class frmMain : System.Windows.Forms.Form, INetworkListener
    {

        #region Method Calendar

        /// <summary>
        /// Writes a received Calendar record onto the given Appointment; nothing is saved here. The
        /// calendarTypeID codes are the inverse of CopyCalendarItems: 3 daily, 6 weekly, 4 monthly,
        /// 5 yearly, 7 weekly every second week. Any other code, such as 2 for a one-time event,
        /// leaves the recurrence pattern as it was.
        /// </summary>
        void AssignAppointmentItems(ref Appointment app, Calendar DLCalendar)
        {
            app.Subject = DLCalendar.subject;
            app.Location = DLCalendar.location;
            // Start and End are set in separate try blocks that swallow errors, so a rejected
            // value leaves that property unchanged and the remaining fields are still copied.
            try
            {
                app.Start = DLCalendar.startDateTime;
            }
            catch { }

            try
            {
                app.End = DLCalendar.endDateTime;
            }
            catch { }

            // When the start is after the end, the user is told and the end is set to the received
            // start, giving a zero-length item; e.g. start 10:00 with end 09:00 becomes 10:00 to
            // 10:00.
            if (app.Start > app.End)
            {
                Utilities.DisplayError(Constants.ErrorLevel.INFORMATION, "End Date must be the same or later than Start Date...");
                app.End = DLCalendar.startDateTime;
            }

            switch (DLCalendar.calendarTypeID)
            {
                case 3: //daily
                    app.RecurrencePattern.RecurrenceType = RecurrenceType.Daily;
                    break;
                // Each day flag equal to 1 ORs its weekday into the cleared mask; e.g. dayMon = 1
                // and dayFri = 1 give Monday | Friday.
                case 6: //weekly
                    app.RecurrencePattern.RecurrenceType = RecurrenceType.Weekly;
                    app.RecurrencePattern.DaysOfWeekMask = 0; // the server's weekdays replace the stored ones
                    if (DLCalendar.dayMon == 1)
                        app.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Monday;
                    if (DLCalendar.dayTue == 1)
                        app.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Tuesday;
                    if (DLCalendar.dayWed == 1)
                        app.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Wednesday;
                    if (DLCalendar.dayThur == 1)
                        app.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Thursday;
                    if (DLCalendar.dayFri == 1)
                        app.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Friday;
                    if (DLCalendar.daySat == 1)
                        app.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Saturday;
                    if (DLCalendar.daySun == 1)
                        app.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Sunday;
                    break;
                case 4: //Monthly
                    app.RecurrencePattern.RecurrenceType = RecurrenceType.Monthly;
                    // DayOfMonth, and MonthOfYear below, are written only when positive, so a zero
                    // keeps the appointment's existing value.
                    if (DLCalendar.dayOfMonth > 0)
                        app.RecurrencePattern.DayOfMonth = DLCalendar.dayOfMonth;
               
                    break;
                case 5: //Yearly
                    app.RecurrencePattern.RecurrenceType = RecurrenceType.Yearly;
                    if (DLCalendar.dayOfMonth > 0)
                        app.RecurrencePattern.DayOfMonth = DLCalendar.dayOfMonth;
                    if (DLCalendar.monthOfYear > 0)
                        app.RecurrencePattern.MonthOfYear = (Microsoft.WindowsMobile.PocketOutlook.Month) DLCalendar.monthOfYear;
                    break;
                case 7: //Bi-weekly
                    app.RecurrencePattern.RecurrenceType = RecurrenceType.Weekly;
                    app.RecurrencePattern.DaysOfWeekMask = 0; // the server's weekdays replace the stored ones
                    if (DLCalendar.dayMon == 1)
                        app.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Monday;
                    if (DLCalendar.dayTue == 1)
                        app.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Tuesday;
                    if (DLCalendar.dayWed == 1)
                        app.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Wednesday;
                    if (DLCalendar.dayThur == 1)
                        app.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Thursday;
                    if (DLCalendar.dayFri == 1)
                        app.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Friday;
                    if (DLCalendar.daySat == 1)
                        app.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Saturday;
                    if (DLCalendar.daySun == 1)
                        app.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Sunday;
                    // Bi-weekly is stored as a weekly pattern with Interval 2; CopyCalendarItems
                    // reads Interval 2 back as code 7.
                    app.RecurrencePattern.Interval = 2;
                    break;
            }

            // Categories arrive URL-encoded and are decoded here; CopyCalendarItems copies them
            // back without encoding.
            app.Categories = HttpUtility.UrlDecode( DLCalendar.categories);


            // The reminder follows alarm only when alarmMin is positive; a zero or negative minute
            // count turns the reminder off even when alarm is true.
            if (DLCalendar.alarmMin > 0)
            {
                app.ReminderSet = DLCalendar.alarm;
                app.ReminderMinutesBeforeStart = DLCalendar.alarmMin;
            }
            else
            {
                app.ReminderSet = false;
                app.ReminderMinutesBeforeStart = 0;
            }
            app.Body = DLCalendar.calendarDetails;

            // sensitivity is cast straight to the Sensitivity enum, mirroring the int cast in
            // CopyCalendarItems.
            app.Sensitivity = (Microsoft.WindowsMobile.PocketOutlook.Sensitivity) DLCalendar.sensitivity;

            // An empty repeatUntil leaves the pattern end untouched. The text before the first '-'
            // is compared with "3000", and for that value nothing changes. Otherwise the whole
            // string is parsed as the pattern end date. A text that Convert.ToDateTime cannot
            // parse, or any other exception in this block, sets NoEndDate instead.
            if (DLCalendar.repeatUntil.Length > 0)
            {
                try
                {
                    String[] tmpStr = DLCalendar.repeatUntil.Split('-');

                    if (tmpStr[0] != "3000")
                    {
                        app.RecurrencePattern.NoEndDate = false;
                        app.RecurrencePattern.PatternEndDate = Convert.ToDateTime( DLCalendar.repeatUntil);
                    }

                }
                catch
                {
                    app.RecurrencePattern.NoEndDate = true;
                }
            }
        }


        /// <summary>
        /// Fills a Calendar record from a device item. itemType 0 means the object is an
        /// Appointment; any other value means a Task. It also builds size, a byte estimate that
        /// starts at calendarHeaderSize and adds 8 per id or date, 1 per bool, 4 per int and each
        /// string's character count. The record comes in by ref and may already carry database
        /// values, which any field not written here keeps.
        /// </summary>
        void CopyCalendarItems(ref Calendar calendar, Object appObject, int itemType)
        {
            // Example: an appointment with subject "Lunch", location "Cafe" and empty categories
            // and body ends at calendarHeaderSize() + 43, that is 8+5+8+8+4+1 for id to recurrence
            // flag, then 4+0+1+4+0.
            calendar.size = calendar.calendarHeaderSize();

            if (itemType == 0) //Appointment
            {
                Appointment app = (Appointment)appObject;

                // ItemId is converted to a 64-bit number through its string form; this is the same
                // key the scan uses for the database row.
                calendar.itemID = Convert.ToInt64(app.ItemId.ToString());
                calendar.size += 8;
                calendar.subject = app.Subject.ToString();
                calendar.size += app.Subject.Length;
                calendar.startDateTime = app.Start;
                calendar.size += 8;
                calendar.endDateTime = app.End;
                calendar.size += 8;
                calendar.location = app.Location.ToString();
                calendar.size += app.Location.Length;
                calendar.IsRecurring = app.IsRecurring;
                calendar.size += 1;
                calendar.recurringType = (int)app.RecurrencePattern.RecurrenceType;

                // Maps the Outlook recurrence type to calendarTypeID, the inverse of
                // AssignAppointmentItems; a non-recurring appointment falls to default and gets 2.
                switch (calendar.recurringType)
                {
                    case (int)RecurrenceType.Daily: //daily
                        calendar.calendarTypeID = 3;
                        break;
                    case (int)RecurrenceType.Weekly: //weekly
                        // The DaysOfWeek flags print as names joined by ", ", e.g. Monday | Friday
                        // gives "Monday, Friday". This becomes "Monday,Friday" and splits into two
                        // names, setting dayMon and dayFri. Flags are only ever set to 1 here,
                        // never cleared.
                        string daysOfWeekStr = app.RecurrencePattern.DaysOfWeekMask.ToString().Replace(", ", ",");
                        char[] splitCharStr = { ',' };

                        string[] recurringDayStr = daysOfWeekStr.Split(splitCharStr);

                        foreach (string tmpDay in recurringDayStr)
                        {
                            if (tmpDay == "Monday")
                                calendar.dayMon = 1;
                            else if (tmpDay == "Tuesday")
                                calendar.dayTue = 1;
                            else if (tmpDay == "Wednesday")
                                calendar.dayWed = 1;
                            else if (tmpDay == "Thursday")
                                calendar.dayThur = 1;
                            else if (tmpDay == "Friday")
                                calendar.dayFri = 1;
                            else if (tmpDay == "Saturday")
                                calendar.daySat = 1;
                            else if (tmpDay == "Sunday")
                                calendar.daySun = 1;
                        }

                        // Interval 2 is reported as code 7; any other interval, including larger
                        // ones, is reported as plain weekly 6.
                        if (app.RecurrencePattern.Interval == 2)
                            calendar.calendarTypeID = 7;
                        else
                            calendar.calendarTypeID = 6;
                        break;
                    case (int)RecurrenceType.Monthly: //Monthly
                        calendar.calendarTypeID = 4;
                        calendar.dayOfMonth = app.RecurrencePattern.DayOfMonth;
                        break;
                    case (int)RecurrenceType.Yearly: //Yearly
                        calendar.calendarTypeID = 5;
                        calendar.dayOfMonth = app.RecurrencePattern.DayOfMonth;
                        calendar.monthOfYear = (int)app.RecurrencePattern.MonthOfYear;
                        break;
                    default:
                        calendar.calendarTypeID = 2; //one time event
                        break;
                }

                // repeatUntil gets a formatted end date only when the pattern has one; otherwise
                // it is empty, which AssignAppointmentItems treats as leaving the pattern end
                // alone.
                if (!app.RecurrencePattern.NoEndDate)
                {
                    calendar.repeatUntil = Utilities.FormatDate(app.RecurrencePattern.PatternEndDate);
                    int occurrences = app.RecurrencePattern.Occurrences;
                }
                else
                    calendar.repeatUntil = "";

                calendar.sensitivity = (int)app.Sensitivity;
                calendar.size += 4;
                calendar.categories = app.Categories;
                calendar.size += app.Categories.Length;
                calendar.alarm = app.ReminderSet;
                calendar.size += 1;
                calendar.alarmMin = app.ReminderMinutesBeforeStart;
                calendar.size += 4;

                calendar.calStatus = 0; //0 = calendar on phone is older than server, 1 = calendar on phone is latest

                calendar.calendarDetails = app.Body;

                calendar.size += app.Body.Length;

                // The checksum comes from the same call the scan in PopulateCalendarThread uses,
                // so the stored value is comparable with the one computed on the next scan.
                calendar.checkSum = Utilities.CalcCalendarCheckSum(app, (int)Constants.CalendarTypeID.APPOINTMENT);
            }
            else //Task
            {
                // A task always gets the TASK type code. Its recurrence fills only the day flags,
                // dayOfMonth and monthOfYear, never calendarTypeID. Unlike an appointment,
                // recurringType counts 4 bytes and no reminder minutes are copied.
                Task task = (Task)appObject;

                calendar.calendarTypeID = (int)Constants.CalendarTypeID.TASK;
                calendar.itemID = Convert.ToInt64(task.ItemId.ToString());
                calendar.subject = task.Subject;
                calendar.size += task.Subject.Length;
                calendar.IsRecurring = task.IsRecurring;
                calendar.size += 1;
                calendar.recurringType = (int)(task.RecurrencePattern.RecurrenceType);
                calendar.size += 4;
                calendar.sensitivity = (int)task.Sensitivity;
                calendar.size += 4;
                calendar.categories = task.Categories;
                calendar.size += task.Categories.Length;



                // There is no default branch, so daily or non-recurring tasks leave the day and
                // month fields as they were.
                switch (task.RecurrencePattern.RecurrenceType)
                {
                    case RecurrenceType.Weekly:
                        string daysOfWeekStr = task.RecurrencePattern.DaysOfWeekMask.ToString().Replace(", ", ",");
                        char[] splitCharStr = { ',' };

                        string[] recurringDayStr = daysOfWeekStr.Split(splitCharStr);

                        foreach (string tmpDay in recurringDayStr)
                        {
                            if (tmpDay == "Monday")
                                calendar.dayMon = 1;
                            else if (tmpDay == "Tuesday")
                                calendar.dayTue = 1;
                            else if (tmpDay == "Wednesday")
                                calendar.dayWed = 1;
                            else if (tmpDay == "Thursday")
                                calendar.dayThur = 1;
                            else if (tmpDay == "Friday")
                                calendar.dayFri = 1;
                            else if (tmpDay == "Saturday")
                                calendar.daySat = 1;
                            else if (tmpDay == "Sunday")
                                calendar.daySun = 1;
                        }

                        break;
                    case RecurrenceType.Monthly:
                        calendar.dayOfMonth = task.RecurrencePattern.DayOfMonth;
                        break;
                    case RecurrenceType.Yearly:
                        calendar.dayOfMonth = task.RecurrencePattern.DayOfMonth;
                        calendar.monthOfYear = (int)task.RecurrencePattern.MonthOfYear;
                        break;
                }

                if (!task.RecurrencePattern.NoEndDate)
                {
                    calendar.repeatUntil = Utilities.FormatDate(task.RecurrencePattern.PatternEndDate);
                    int occurrences = task.RecurrencePattern.Occurrences;
                }
                else
                    calendar.repeatUntil = "";

                // Sensitivity and categories are assigned again here; their sizes were counted
                // above.
                calendar.sensitivity = (int)task.Sensitivity;
                calendar.categories = task.Categories;
                // Only the reminder flag is copied for tasks, counted as 1 byte.
                calendar.alarm = task.ReminderSet;
                calendar.size += 1;



                calendar.calStatus = 0; //0 = calendar on phone is older than server, 1 = calendar on phone is latest

                calendar.calendarDetails = task.Body;

                calendar.size += task.Body.Length;

                // Start and due dates fill startDateTime and endDateTime but add nothing to size.
                calendar.startDateTime = task.StartDate;
                calendar.endDateTime = task.DueDate;

                calendar.checkSum = Utilities.CalcCalendarCheckSum(task, (int)Constants.CalendarTypeID.TASK);

            }
        }


        #endregion

        /// <summary>
        /// Status given to each new record before the database lookup; a record still holding it
        /// afterwards is neither listed nor counted.
        /// </summary>
        const int EVENT_STATUS_NOT_SYNC = -1;

        #region Search Data
        /// <summary>
        /// With blocking true the scan runs on the calling thread and returns when done; otherwise
        /// a new thread runs it and this method returns at once. Exceptions raised here, including
        /// one from starting the thread, are swallowed.
        /// </summary>
        private void GetAllCalendar(bool blocking)
        {
            try
            {
                lvCalendar.Items.Clear();
                lvCalendar.CheckBoxes = true;
                // The list is emptied first so that CalendarList.Count, which drives the 300 cap
                // and the status text, starts from zero.
                Utilities.CalendarList.Clear();
                ToggleNoItemDisplay(lvCalendar, rm.GetString("DEFAULT_REFRESH_CAL", ci));
                if (blocking)
                {
                    this.PopulateCalendarThread();
                }
                else
                {
                    Thread PopulateCalendarListThread = new Thread(new ThreadStart(this.PopulateCalendarThread));
                    PopulateCalendarListThread.Start();
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs on the form's thread through Invoke, with the Calendar record as sender. Status 1
        /// adds a checked row and adds its size to g_totalSize. Status 0 adds an unchecked row. Any
        /// other status adds no row, but the total and the empty-list placeholder are still
        /// refreshed.
        /// </summary>
        private void UpdateCalendarUI(object sender, EventArgs e)
        {
            Calendar calendar = (Calendar)sender;
            String tmpSubject = calendar.subject.TrimEnd(new char[] { ' ' });
            ListViewItem lvItm = new ListViewItem(tmpSubject);
            lvItm.ImageIndex = 11;

            if (calendar.status == 1)
            {
                lvCalendar.Items.Add(lvItm).Checked = true;
                this.g_totalSize += calendar.size;
            }

            if (calendar.status == 0)
            {
                lvCalendar.Items.Add(lvItm).Checked = false;
            }

            this.UpdateArchiveStatus(this.g_totalSize);
            this.ToggleNoItemDisplay(lvCalendar, rm.GetString("DEFAULT_REFRESH_CAL", ci));
        }


        /// <summary>
        /// Shows size in whole kilobytes of 1000 bytes. The division is an integer division before
        /// the result reaches the float, so 2500 shows "2 Kb", and any size up to and including
        /// 1000 shows "0 Kb".
        /// </summary>
        void UpdateArchiveStatus(int size)
        {
            try
            {
                float ISize = 0;

                if (size > 1000)
                {
                    ISize = size / 1000;
                }
                
                this.updateSyncDataValue(7, rm.GetString("TOTAL", ci) + ISize + " Kb", false);
            }
            catch { }
        }
    

        /// <summary>
        /// Does the scan itself, possibly on a worker thread, so every list view change goes
        /// through Invoke. It opens the database, walks all appointments and then all tasks, and
        /// decides from each stored row whether to list the item.
        /// </summary>
        void PopulateCalendarThread()
        {
            try
            {
                // This flag is a re-entry guard, so a second search does nothing while one is
                // running. It is set before the first UI call and reset at the end of the normal
                // path or in the outer catch.
                if (!this.isCalendarRunning)
                {
                    this.isCalendarRunning = true;
                    this.Invoke(new EventHandler(this.FinishThreadProcessing), new object[] { rm.GetString("DEFAULT_REFRESH_CAL", ci) });
                    this.isSearch[6] = true;

                    Utilities.Logging("start search calendar");

                    int itmIndex = 0;
                    Database dBase = new Database();
                    int fileSize = 0;
                    int itemSelected = 0;

                    dBase.OpenCn();

                    string status = "0 " + rm.GetString("ITEMS", ci) + ", 0 " + rm.GetString("SELECTED", ci) + ", 0 " + rm.GetString("KBYTES", ci);
                    String prevStatus = "";
                    // Set when the 300-record cap ends a loop; it blocks the delete step after the
                    // scan.
                    bool bCapReached = false;
                    OutlookSession oSession = null;

                    try
                    {
                        oSession = new OutlookSession();

                        AppointmentCollection pAppointments = oSession.Appointments.Items;

                        // Every stored Calendar row is marked first, and DeleteMarkItems runs only
                        // after a full scan. If a stop request or the 300 cap cuts the scan short,
                        // the marked rows are kept, so items not reached are not deleted.
                        dBase.MarkAllForDelete("Calendar");

                        this.updateSyncDataValue(6, status, true);
                        this.Invoke(new EventHandler(this.FinishThreadProcessing), new object[] { rm.GetString("DEFAULT_REFRESH_CAL", ci) });

                        foreach (Appointment app in pAppointments)
                        {
                            // The cap counts listed records in CalendarList, not items scanned,
                            // and is checked before each item. At most 300 records are listed
                            // across appointments and tasks together.
                            if (Utilities.CalendarList.Count >= 300)
                            {
                                MessageBox.Show(rm.GetString("RSEVEN_FOUND", ci) + 300 + " " + rm.GetString("FOUND_CALENDAR", ci));
                                this.updateSyncDataValue(6, status, false);
                                bCapReached = true;
                                break;
                            }

                            // A stop request is checked once per item, and it leaves the rows
                            // marked for deletion in place.
                            if (_bStopSearchData)
                            {
                                this.updateSyncDataValue(6, status, false);
                                break;
                            }

                            Calendar calendar = new Calendar();

                            Int64 itmID = Convert.ToInt64(app.ItemId.ToString());
                            calendar.status = EVENT_STATUS_NOT_SYNC;
                            int checksum = Utilities.CalcCalendarCheckSum(app, (int)Constants.CalendarTypeID.APPOINTMENT);

                            // When a row exists, IsCalendarExist fills the record by ref; the code
                            // below relies on the status and checkSum it leaves there.
                            bool bCalendarExist = dBase.IsCalendarExist(itmID, ref calendar);

                            // A new item gets a row holding its checksum and status 1, so it is
                            // listed as selected.
                            if (!bCalendarExist)
                            {
                                dBase.InsertCalendar(itmID);                                
                                dBase.UpdateCalendar(itmID, "checksum", checksum);
                                calendar.status = 1; //new Event
                            }


                            calendar.iconIndex = 5;

                            // Status 0 or 1 is listed as stored, 0 unchecked and 1 checked. Status
                            // 2 is listed only when the fresh checksum differs from a positive
                            // stored one; e.g. stored 500 and fresh 730 qualifies, but stored 0
                            // never does. Such an item is saved as status 1 with the new checksum.
                            if (calendar.status < 2 && calendar.status > -1)
                            {                                
                                CopyCalendarItems(ref calendar, app, 0);
                                Utilities.CalendarList.Add(calendar);
                                
                                this.Invoke(new EventHandler(this.UpdateCalendarUI), new object[] { calendar });
                            }
                            else if (calendar.status == 2 && checksum != calendar.checkSum && calendar.checkSum > 0)
                            {
                                CopyCalendarItems(ref calendar, app, 0);                                
                                // itmIndex stays 0 throughout, so each changed item is inserted at
                                // the front of the list, ahead of earlier ones.
                                Utilities.CalendarList.Insert(itmIndex, calendar);
                                
                                // Status becomes 1 before the UI call, so UpdateCalendarUI adds
                                // the item checked and counts its size.
                                calendar.status = 1;
                                dBase.UpdateCalendar(calendar.itemID, "status", 1);
                                dBase.UpdateCalendar(calendar.itemID, "checksum", checksum);

                                
                                this.Invoke(new EventHandler(this.UpdateCalendarUI), new object[] { calendar });
                            }                                

                        
                            // fileSize and itemSelected count selected records for the status text
                            // only; g_totalSize is kept separately by UpdateCalendarUI.
                            if (calendar.status == 1)
                            {
                                fileSize += calendar.size;
                                itemSelected++;
                            }

                            // The status text is refreshed only when it has changed and the list
                            // count is a multiple of 10, e.g. at 10, 20 or 30 listed records. The
                            // finally block writes the last value whatever the count.
                            status = Utilities.CalendarList.Count + " " + rm.GetString("ITEMS", ci) + ", " + itemSelected + " " + rm.GetString("SELECTED", ci) + ", " + fileSize / 1000 + " " + rm.GetString("KBYTES", ci);
                            if (status != prevStatus)
                            {
                                if (Utilities.CalendarList.Count % 10 == 0)
                                {
                                    this.updateSyncDataValue(6, status, true);
                                    prevStatus = status;
                                }
                            }

                        }



                        // Tasks follow the same steps as appointments, using icon 4 and the TASK
                        // type for checksum and copy. The cap check sees the count carried over
                        // from the appointments.
                        TaskCollection pTask = oSession.Tasks.Items;
                        foreach (Task task in pTask)
                        {
                            if (Utilities.CalendarList.Count >= 300)
                            {
                                MessageBox.Show(rm.GetString("RSEVEN_FOUND", ci) + 300 + " " + rm.GetString("FOUND_CALENDAR", ci));
                                this.updateSyncDataValue(6, status, false);
                                bCapReached = true;
                                break;
                            }

                            if (_bStopSearchData)
                            {
                                this.updateSyncDataValue(6, status, false);
                                break;
                            }

                            Calendar calendar = new Calendar();

                            Int64 itmID = Convert.ToInt64(task.ItemId.ToString());
                            calendar.status = EVENT_STATUS_NOT_SYNC;
                            int checksum = Utilities.CalcCalendarCheckSum(task, (int)Constants.CalendarTypeID.TASK);

                            bool bCalendarExist = dBase.IsCalendarExist(itmID, ref calendar);

                            if (!bCalendarExist)
                            {
                                dBase.InsertCalendar(itmID);
                                dBase.UpdateCalendar(itmID, "checksum", checksum);

                                calendar.status = 1; //new Event
                            }


                            calendar.iconIndex = 4;


                            if (calendar.status < 2 && calendar.status > -1)
                            {
                                CopyCalendarItems(ref calendar, task, 1);
                                Utilities.CalendarList.Add(calendar);
                                this.Invoke(new EventHandler(this.UpdateCalendarUI), new object[] { calendar });
                                
                            }
                            else if (calendar.status == 2 && checksum != calendar.checkSum && calendar.checkSum > 0)
                            {
                                CopyCalendarItems(ref calendar, task, 1);
                                Utilities.CalendarList.Insert(itmIndex, calendar);

                                calendar.status = 1;
                                dBase.UpdateCalendar(calendar.itemID, "status", 1);
                                dBase.UpdateCalendar(calendar.itemID, "checksum", checksum);

                                this.Invoke(new EventHandler(this.UpdateCalendarUI), new object[] { calendar });
                            }

                          
                            if (calendar.status == 1)
                            {
                                fileSize += calendar.size;
                                itemSelected++;
                            }

                            status = Utilities.CalendarList.Count + " " + rm.GetString("ITEMS", ci) + " , " + itemSelected + " " + rm.GetString("SELECTED", ci) + ", " + fileSize / 1000 + rm.GetString("KBYTES", ci);
                            if (status != prevStatus)
                            {
                                if (Utilities.CalendarList.Count % 10 == 0)
                                {
                                    this.updateSyncDataValue(6, status, true);
                                    prevStatus = status;
                                }
                            }

                        }
                        
                        Hashtable htDeleted = new Hashtable();

                        dBase.GetDeletedItems(ref htDeleted, "Calendar");


                        // A scan cut short by a stop request or by the 300 cap keeps the marked
                        // rows, so the rows of items it did not reach are not deleted.
                        if (!this._bStopSearchData && !bCapReached)
                        {
                            dBase.DeleteMarkItems("Calendar");
                        }
                    }
                    catch (Exception excep)
                    {
                        // Any exception ends both loops, shows FAILED_SAVE with the message and
                        // skips the delete step; the finally block still runs.
                        Utilities.DisplayError(Constants.ErrorLevel.ERROR, rm.GetString("FAILED_SAVE", ci) + "\r\n" + excep.Message);
                    }
                    finally
                    {
                        this.updateSyncDataValue(6, status, false);
                        
                        // Errors during cleanup are swallowed, so the running flag below is still
                        // cleared.
                        try
                        {
                            // The session is disposed on every path, also after an exception.
                            if (oSession != null)
                            {
                                oSession.Dispose();
                            }
                            this.Invoke(new EventHandler(this.FinishThreadProcessing), new object[] { "" });
                            this.Invoke(new EventHandler(this.UpdateEmptyCalendarUI));
                            if (dBase != null)
                            {                                
                                dBase.CloseCn();
                            }

                        }
                        catch { }
                        
                    }

                    Utilities.Logging("end search calendar = " + Utilities.CalendarList.Count);
                    // Clearing the flag lets the next search start.
                    this.isCalendarRunning = false;
                }
            }
            catch
            {
                // An exception that escapes, e.g. from the first Invoke or from opening the
                // database, also clears the flag so later searches are not blocked.
                this.isCalendarRunning = false;
            }
        }


        #endregion


    }
}
