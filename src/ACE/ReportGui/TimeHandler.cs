/*
 * Holds a time of day as a TimeSpan and exposes hours, minutes and seconds as two-digit strings
 * for two-way binding. Each setter parses its text, rebuilds the time and normalises it back into
 * a single day. It then notifies the other components, because overflow or borrow can change them.
 * Text that fails to parse leaves the time unchanged. "Updated" is raised after every set and
 * after SetTime, so one handler can react to any change.
 */
using System;
using System.ComponentModel;

namespace ACE.ReportGui
{
    public class TimeHandler : INotifyPropertyChanged
    {
        private TimeSpan time;

        public enum TimeComponent { Hours, Minutes, Seconds }


        /// <summary>
        /// Starts at the current time of day, including fractions of a second; SetTime keeps whole
        /// seconds only.
        /// </summary>
        public TimeHandler()
        {
            time = DateTime.Now.TimeOfDay;
        }

        public void SetTime(DateTime dateTime)
        {
            time = new TimeSpan(dateTime.Hour, dateTime.Minute, dateTime.Second);
            OnPropertyChanged("Hours");
            OnPropertyChanged("Minutes");
            OnPropertyChanged("Seconds");
            OnPropertyChanged("Updated");
        }

        /// <summary>
        /// Checks only the upper bound: hours below 24, minutes and seconds below 60; negative
        /// values pass.
        /// </summary>
        public bool BoundryOK(TimeComponent timeComponent, int value)
        {
            switch (timeComponent)
            {
                case TimeComponent.Hours:
                    return value < 24;
                default:
                    return value < 60;
            }
        }


        public string Hours
        {
            get
            {
                return time.Hours.ToString("00");
            }
            set
            {
                try
                {
                    // Out-of-range values carry over: Hours = "25" gives one day and one hour,
                    // which normalisation turns into 01:mm:ss.
                    time = new TimeSpan(Convert.ToInt16(value), time.Minutes, time.Seconds);
                    KeepTimeAsPositiveValues();
                    OnPropertyChanged("Minutes");
                    OnPropertyChanged("Seconds");
                }
                catch (Exception)
                {
                    time = new TimeSpan(0, time.Hours, time.Minutes, time.Seconds); // Reset
                    OnPropertyChanged("Hours");
                }
                OnPropertyChanged("Updated");
            }
        }


        public string Minutes
        {
            get
            {
                return time.Minutes.ToString("00");
            }
            set
            {
                try
                {
                    // At 10:00:00, Minutes = "75" builds 11:15:00, which is why Hours is notified
                    // too.
                    time = new TimeSpan(time.Hours, Convert.ToInt16(value), time.Seconds);
                    KeepTimeAsPositiveValues();
                    OnPropertyChanged("Seconds");
                    OnPropertyChanged("Hours");
                }
                catch (Exception)
                {
                    time = new TimeSpan(0, time.Hours, time.Minutes, time.Seconds); // Reset
                }
                OnPropertyChanged("Updated");
            }
        }


        public string Seconds
        {
            get
            {
                return time.Seconds.ToString("00");
            }
            set
            {
                try
                {
                    time = new TimeSpan(time.Hours, time.Minutes, Convert.ToInt16(value));
                    KeepTimeAsPositiveValues();
                    OnPropertyChanged("Minutes");
                    OnPropertyChanged("Hours");
                }
                catch (Exception)
                {
                    time = new TimeSpan(0, time.Hours, time.Minutes, time.Seconds); // Reset
                }
                OnPropertyChanged("Updated");
            }
        }

        /// <summary>
        /// Borrow example: at 00:00:00, Minutes = "-5" gives negative components, so 24 hours are
        /// added to reach 23:55:00. The rebuild then drops the day part, keeping the time within
        /// one day.
        /// </summary>
        public void KeepTimeAsPositiveValues()
        {
            if (time.Seconds < 0 || time.Minutes < 0 || time.Hours < 0)
                time = time.Add(new TimeSpan(24, 0, 0));

            time = new TimeSpan(0, time.Hours, time.Minutes, time.Seconds);
        }

        private void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
