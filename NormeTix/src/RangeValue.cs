/*
 * Describes a date range as a preset Duration or a Custom span with optional start and end dates.
 * FromToDate reads it to build boundaries, and it also supplies display text and value equality.
 */
using System;
using NormeTix.LocalModels;
using NormeTix.Settings;

namespace NormeTix
{
    public class RangeValue
    {
        public DateDuration Duration { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Shows "start to end" in CompanySettings.DateFormat only when both dates are set.
        /// Otherwise it shows the upper-case preset label.
        /// </summary>
        public string TitleText => StartDate != null && EndDate != null
            ? StartDate.Value.ToString(CompanySettings.DateFormat) + " to " + EndDate.Value.ToString(CompanySettings.DateFormat)
            : ToString();

        public override string ToString()
        {
            switch(Duration)
            {
                case DateDuration.Today:
                    return "TODAY";
                case DateDuration.Shift:
                    return "SHIFT";
                case DateDuration.ThisWeek:
                    return "THIS WEEK";
                case DateDuration.ThisMonth:
                    return "THIS MONTH";
                case DateDuration.NextWeek:
                    return "NEXT WEEK";
                case DateDuration.Custom:
                    return "CUSTOM";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Builds a range with no dates, as presets need.
        /// </summary>
        public static RangeValue FromDateDuration(DateDuration dateDuration)
        {
            return new RangeValue { Duration = dateDuration };
        }

        /// <summary>
        /// Presets are equal when their Durations match, whatever dates they hold. Custom ranges
        /// also need equal StartDate and EndDate, where two nulls count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as RangeValue;
            if (other != null && other.Duration == Duration)
            {
                if (Duration == DateDuration.Custom)
                {
                    return (StartDate == other.StartDate && EndDate == other.EndDate);
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses only Duration, which every pair of equal ranges shares, so equal ranges always hash
        /// the same.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)Duration;
        }
    }
}
