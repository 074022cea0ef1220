/*
 * Stores a date and time as separate year, month, day, hour, minute and second fields. It converts
 * them to and from DateTime and Unix seconds. The DateTime, Date and UtsSeconds properties all
 * read and write those same fields, and the individual component properties expose them one by
 * one. Conversions to and from Unix seconds use the machine's local time zone.
 */
using System;

namespace LockConfigurator.Models
{
    /// <summary>
    /// Формат времени.
    /// </summary>
    public class TimeContext
    {
        /// <summary>
        /// The year, month and day are public fields, so they can be changed without any
        /// validation. The DateTime and Date getters then throw ArgumentOutOfRangeException for an
        /// impossible combination, such as month 13, or day 31 in month 4.
        /// </summary>
        public int _year;
        public int _month;
        public int _day;
        private short _seconds;
        private short _minutes;
        private short _hours;

        /// <summary>
        /// Контекст даты и времени.
        /// </summary>
        public DateTime DateTime
        {
            get => new DateTime(_year, _month, _day, _hours, _minutes, _seconds);
            set
            {
                // The short casts cannot overflow: hours, minutes and seconds stay below 60.
                _year = value.Year;
                _month = value.Month;
                _day = value.Day;
                _hours = (short)value.Hour;
                _minutes = (short)value.Minute;
                _seconds = (short)value.Second;
            }
        }

        /// <summary>
        /// Контекст даты.
        /// </summary>
        public DateTime Date
        {
            // Setting Date replaces only the calendar part and keeps the stored hours, minutes and
            // seconds.
            get => new DateTime(_year, _month, _day);
            set
            {
                _year = value.Year;
                _month = value.Month;
                _day = value.Day;
            }
        }

        /// <summary>
        /// Год.
        /// </summary>
        public int Year
        {
            get => _year;
            set => _year = value;
        }

        /// <summary>
        /// Месяц.
        /// </summary>
        public int Month
        {
            get => _month;
            set => _month = value;
        }

        /// <summary>
        /// День.
        /// </summary>      
        public int Day
        {
            get => _day;
            set => _day = value;
        }

        /// <summary>
        /// Часы.
        /// </summary>
        public short Hours
        {
            get => _hours;
            set => _hours = value;
        }

        /// <summary>
        /// Минуты.
        /// </summary>
        public short Minutes
        {
            get => _minutes;
            set => _minutes = value;
        }

        /// <summary>
        /// Секунды.
        /// </summary> 
        public short Seconds
        {
            get => _seconds;
            set => _seconds = value;
        }

        /// <summary>
        /// Кол-во секунд с 01.01.1970.
        /// </summary>
        public long UtsSeconds
        {
            get 
            {
                // The offset is taken from the local time zone for this particular date, so
                // daylight-saving changes are respected. For example, 2020-01-01 00:00:00 in a
                // zone at UTC+3 gives 1577836800 − 10800 = 1577826000.
                DateTimeOffset dt = new DateTimeOffset(Year, Month, Day, Hours, Minutes, Seconds,TimeZoneInfo.Local.GetUtcOffset(this.DateTime));                
                return dt.ToUnixTimeSeconds();
            }
            set
            {
                // The Unix seconds are turned into local wall-clock time before being split into
                // fields, which makes this the reverse of the getter.
                var dt = System.DateTimeOffset.FromUnixTimeSeconds(value).LocalDateTime;
                this.DateTime = dt;
                Hours = (short)dt.Hour;
                Minutes = (short)dt.Minute;
                Seconds = (short)dt.Second;
            }
        }

        public TimeContext()
        {
            DateTime = DateTime.Now;
        }

        public TimeContext(long secs)
        {
            UtsSeconds = secs;
        }

        public static TimeContext FromDateTime(DateTime dateTime)
        {
            // The object initializer runs after the parameterless constructor, so the DateTime.Now
            // value set there is overwritten.
            return new TimeContext { DateTime = dateTime };
        }

        public override string ToString()
        {
            // Formatted with the current culture, so the text changes with regional settings.
            return DateTime.ToString();
        }
    }
}
