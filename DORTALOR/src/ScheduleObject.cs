/*
 * Describes a time window for automatic runs: a start time of day, one weekday or every day, a
 * length in minutes and an on/off switch. ShouldRun checks the current local time against the
 * window, ScheduleToString gives a readable summary, and each setter raises PropertyChanged for
 * binding.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace DORTALOR
{
    public class ScheduleObject : INotifyPropertyChanged
    {
        private DateTime _StartTime;
        private DayOfWeek _DayOfWeek;

        private bool _AllDays;
        private int _Duration;
        private bool _enabled;

        /// <summary>
        /// New entries start enabled. Other fields keep their defaults, so DayOfWeek is Sunday,
        /// Duration is 0 and StartTime is DateTime.MinValue.
        /// </summary>
        public ScheduleObject()
        {
            Enabled = true;
        }

        /// <summary>
        /// ShouldRun uses only the hour, minute and second; the date part is ignored.
        /// </summary>
        public DateTime StartTime
        {
            get
            {
                return _StartTime;
            }
            set
            {
                _StartTime = value;
                RaisePropertyChanged();
            }
        }
        public DayOfWeek DayOfWeek
        {
            get
            {
                return _DayOfWeek;
            }
            set
            {
                _DayOfWeek = value;
                RaisePropertyChanged();
            }
        }
        public bool AllDays
        {
            get
            {
                return _AllDays;
            }
            set
            {
                _AllDays = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Length in minutes; with 0, ShouldRun is never true.
        /// </summary>
        public int Duration
        {
            get
            {
                return _Duration;
            }
            set
            {
                _Duration = value;
                RaisePropertyChanged();
            }
        }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Turning Duration into a TimeSpan and back to minutes gives the same number, so 90 shows
        /// as "for 90 minutes". The text is fixed English.
        /// </summary>
        [XmlIgnore]
        public string ScheduleToString
        {
            get
            {
                if (AllDays)
                {
                    return "Everyday at " + StartTime.ToShortTimeString() + ", for " + TimeSpan.FromMinutes(Duration).TotalMinutes.ToString() + " minutes";
                }
                else
                {
                    return DayOfWeek.ToString() + " at " + StartTime.ToShortTimeString() + ", for " + TimeSpan.FromMinutes(Duration).TotalMinutes.ToString() + " minutes";
                }
            }
        }

        /// <summary>
        /// Gives false when disabled or when the window did not start on its weekday, unless
        /// AllDays is set; otherwise it compares only clock times. For example, start 22:00 with
        /// Duration 60 gives true at 22:30, and Duration 180 still gives true at 00:30 next day.
        /// </summary>
        public bool ShouldRun()
        {
            if (!Enabled)
            {
                return false;
            }

            // Before the start time of day, the window that counts began the day before and may
            // run past midnight.
            bool startedYesterday = DateTime.Now.TimeOfDay < StartTime.TimeOfDay;
            if (AllDays || DayOfWeek == DateTime.Now.AddDays(startedYesterday ? -1 : 0).DayOfWeek)
            {
                // Both times go onto fixed dates, the start on the first and now on the first or,
                // after midnight, the second, so subtracting them compares only times of day.
                DateTime startTime = new DateTime(2000, 01, 01, StartTime.Hour, StartTime.Minute, StartTime.Second);

                DateTime nowTime = new DateTime(2000, 01, startedYesterday ? 2 : 1, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);

                DateTime endTime = startTime.Add(TimeSpan.FromMinutes(Duration));

                // Both bounds are exclusive: at exactly 22:00 or 23:00 for the example above, the
                // result is false.
                if (((nowTime - startTime).TotalMinutes > 0) && ((endTime - nowTime).TotalMinutes > 0))
                {
                    return true;
                }
            }

            return false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged([CallerMemberName] string caller = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(caller));
            }
        }
    }
}
