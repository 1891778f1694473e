using System;
using System.Globalization;

namespace Belvizo
{
    /// <summary>
    /// Raises SchedulerRaised when an automatic backup is due, as the settings say
    /// (Utilities.GetScheduler): status "1" is on; frequency Daily, Weekly or Monthly; day a week
    /// day name for Weekly or a day of the month (1-31, cut to the month's last day) for Monthly;
    /// time "HH:mm". The settings are read again once a minute, so changes apply without a restart.
    /// Each due time raises once; a due time in the minute Start is called counts. The event is
    /// raised by a Windows Forms timer on the thread that called Start (the UI thread), with the
    /// [backup type] setting as Itemtype.
    /// </summary>
    public class Schedule
    {
        public const string DAILY = "Daily";
        public const string WEEKLY = "Weekly";
        public const string MONTHLY = "Monthly";

        public event SchedulerEventHandler SchedulerRaised;

        private System.Windows.Forms.Timer timer;
        private object sync = new object();
        // Due times before this one are past; it only moves forward.
        private DateTime checkFrom;
        private DateTime lastRaised = DateTime.MinValue;

        public Schedule()
        {
        }

        public void Start()
        {
            lock (sync)
            {
                if (timer != null)
                {
                    return;
                }
                checkFrom = TruncateToMinute(DateTime.Now);
                timer = new System.Windows.Forms.Timer();
                timer.Interval = 1;
                timer.Tick += new EventHandler(this.Check);
                timer.Start();
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
            }
        }

        /// <summary>
        /// The first due time at or after <paramref name="from"/>, or DateTime.MaxValue when the
        /// schedule is off or its values can't be read.
        /// </summary>
        public static DateTime NextDueTime(string status, string frequency, string day, string time, DateTime from)
        {
            DateTime clock;
            if (status != "1" || time == null
                || !DateTime.TryParseExact(time.Trim(), "H:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out clock))
            {
                return DateTime.MaxValue;
            }
            TimeSpan timeOfDay = clock.TimeOfDay;
            DateTime due;
            if (string.Compare(frequency, DAILY, true, CultureInfo.InvariantCulture) == 0)
            {
                due = from.Date + timeOfDay;
                if (due < from)
                {
                    due = due.AddDays(1);
                }
                return due;
            }
            if (string.Compare(frequency, WEEKLY, true, CultureInfo.InvariantCulture) == 0)
            {
                DayOfWeek weekDay;
                if (day == null || !Enum.TryParse<DayOfWeek>(day.Trim(), true, out weekDay) || !Enum.IsDefined(typeof(DayOfWeek), weekDay))
                {
                    return DateTime.MaxValue;
                }
                due = from.Date.AddDays(((int)weekDay - (int)from.DayOfWeek + 7) % 7) + timeOfDay;
                if (due < from)
                {
                    due = due.AddDays(7);
                }
                return due;
            }
            if (string.Compare(frequency, MONTHLY, true, CultureInfo.InvariantCulture) == 0)
            {
                int dayOfMonth;
                if (day == null || !int.TryParse(day.Trim(), out dayOfMonth) || dayOfMonth < 1 || dayOfMonth > 31)
                {
                    return DateTime.MaxValue;
                }
                DateTime month = new DateTime(from.Year, from.Month, 1);
                for (int i = 0; i < 2; i++)
                {
                    due = month.AddDays(Math.Min(dayOfMonth, DateTime.DaysInMonth(month.Year, month.Month)) - 1) + timeOfDay;
                    if (due >= from)
                    {
                        return due;
                    }
                    month = month.AddMonths(1);
                }
            }
            return DateTime.MaxValue;
        }

        private static DateTime TruncateToMinute(DateTime value)
        {
            return new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, 0, value.Kind);
        }

        private void Check(object sender, EventArgs e)
        {
            bool raise = false;
            try
            {
                lock (sync)
                {
                    if (timer == null)
                    {
                        return;
                    }
                    string status = "", frequency = "", day = "", time = "";
                    Utilities.GetScheduler(ref status, ref frequency, ref day, ref time);
                    DateTime now = DateTime.Now;
                    DateTime due = NextDueTime(status, frequency, day, time, checkFrom);
                    if (due <= now && due > lastRaised)
                    {
                        raise = true;
                        lastRaised = due;
                        // Due times missed while the timer was held up are not raised again.
                        checkFrom = TruncateToMinute(now).AddMinutes(1);
                    }
                    // The next check is just after the next minute begins.
                    timer.Interval = 60500 - now.Second * 1000 - now.Millisecond;
                }
                if (raise && SchedulerRaised != null)
                {
                    SchedulerEventArgs args = new SchedulerEventArgs();
                    args.Itemtype = Utilities.GetUploadItemType();
                    SchedulerRaised(this, args);
                }
            }
            catch (Exception ex)
            {
                Utilities.Logging("scheduler: " + ex.Message);
            }
        }
    }
}
