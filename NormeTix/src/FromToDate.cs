/*
 * Turns a RangeValue into a pair of long boundaries, converted with the ToLong extension. Preset
 * ranges are built from today's local date and end one millisecond before the next period starts.
 * When utc is true, the local UTC offset is subtracted, so the boundaries are local midnights
 * expressed in UTC. Shift ranges also depend on the current time of day compared with the shift
 * start and end.
 */
using System;
using System.Collections.Generic;

using SQLite;

using NormeTix.Settings;
using NormeTix.Extensions;
using NormeTix.LocalModels;

namespace NormeTix {
    class FromToDate
    {
        /// <summary>
        /// Both default to 0. This value stays in place for a missing Custom date, a Shift case
        /// that matches no branch, or a Duration with no case.
        /// </summary>
        public long FromDate = 0;
        public long ToDate = 0;

        /// <summary>
        /// range must not be null. shiftStart and shiftEnd are read only for DateDuration.Shift.
        /// </summary>
        public static FromToDate ForValues(RangeValue range, bool utc, TimeSpan? shiftStart, TimeSpan? shiftEnd){
            long fromDate = 0;
            long toDate = 0;

            switch (range.Duration)
            {

                case DateDuration.Today:

                    double minutes = 0;
                    // At UTC+10, minutes is 600, so fromDate becomes 14:00 UTC the day before,
                    // which is local midnight. toDate is 23:59:59.999 local, shifted the same way.
                    if (utc)
                    {
                        minutes = TimeZoneInfo.Local.GetUtcOffset(DateTime.Today).TotalMinutes;
                    }
                    fromDate = DateTime.Today.AddMinutes(-minutes).ToLong();
                    toDate = DateTime.Today.AddMinutes(-minutes).AddDays(1).AddMilliseconds(-1).ToLong();
                    break;

                case DateDuration.ThisWeek:
                    // Weeks start on Monday, and Sunday (0) counts as 6 days after Monday. On a
                    // Wednesday (3), numberOfDays is 2, so dtDate is this Monday.
                    int numberOfDays = DateTime.Today.DayOfWeek == 0 ? 6 : (int)DateTime.Today.DayOfWeek - 1;
                    double thismins = 0;
                    System.DateTime dtDate = DateTime.Today.AddDays(-numberOfDays);
                    if (utc)
                    {
                        thismins = TimeZoneInfo.Local.GetUtcOffset(dtDate).TotalMinutes;
                    }
                    fromDate = dtDate.AddMinutes(-thismins).ToLong();
                    double thismins2 = 0;
                    // The end uses the offset at next Monday, separate from the start offset. This
                    // keeps the result right when a daylight-saving change falls inside the week.
                    if (utc)
                    {
                        thismins2 = TimeZoneInfo.Local.GetUtcOffset(dtDate.AddDays(7)).TotalMinutes;
                    }
                    toDate = dtDate.AddMinutes(-thismins2).AddDays(7).AddMilliseconds(-1).ToLong();
                    break;

                case DateDuration.ThisMonth:

                    // On the 17th, AddDays(-16) gives the 1st. lastdayofMonth is the last
                    // millisecond of the month, not midnight of its last day.
                    System.DateTime firstdayofMonth = DateTime.Today.AddDays(-DateTime.Today.Day + 1);
                    System.DateTime lastdayofMonth = firstdayofMonth.AddMonths(1).AddMilliseconds(-1);
                    double m = 0;
                    if (utc)
                    {
                        m = TimeZoneInfo.Local.GetUtcOffset(firstdayofMonth).TotalMinutes;
                    }
                    double m2 = 0;
                    if (utc)
                    {
                        m2 = TimeZoneInfo.Local.GetUtcOffset(lastdayofMonth).TotalMinutes;
                    }
                    fromDate = (firstdayofMonth.AddMinutes(-m)).ToLong();
                    toDate = (lastdayofMonth.AddMinutes(-m2)).ToLong();
                    break;

                case DateDuration.NextWeek:

                    // Same Monday as ThisWeek, moved 7 days later. The range runs from next Monday
                    // to one millisecond before the Monday after it.
                    int noOfDays = DateTime.Today.DayOfWeek == 0 ? 6 : (int)DateTime.Today.DayOfWeek - 1;
                    DateTime nWeek = DateTime.Today.AddDays(-noOfDays);
                    var nextWeek = nWeek.AddDays(7);
                    double nmins1 = 0;
                    if (utc)
                    {
                        nmins1 = TimeZoneInfo.Local.GetUtcOffset(nextWeek).TotalMinutes;
                    }
                    double nmins2 = 0;
                    if (utc)
                    {
                        nmins2 = TimeZoneInfo.Local.GetUtcOffset(nextWeek.AddDays(7)).TotalMinutes;
                    }
                    fromDate = nextWeek.AddMinutes(-nmins1).ToLong();
                    toDate = nextWeek.AddMinutes(-nmins2).AddDays(7).AddMilliseconds(-1).ToLong();

                    break;

                case DateDuration.Custom:
                    // Custom dates are used as given, and the utc flag is not applied. A missing
                    // start gives 0. A missing end gives 0, and a present end is pushed to the
                    // last millisecond of that day.
                    fromDate = (range.StartDate?.ToLong()).GetValueOrDefault();
                    toDate = range.EndDate == null ? 0 : range.EndDate.GetValueOrDefault().AddDays(1).AddMilliseconds(-1).ToLong();
                    break;
                case DateDuration.Shift:
                    double mins = 0;
                    if (utc)
                    {
                        mins = TimeZoneInfo.Local.GetUtcOffset(DateTime.Today).TotalMinutes;
                    }
                    var date1 = DateTime.Today.AddMinutes(-mins);
                    var date2 = DateTime.Today.AddMinutes(-mins).AddDays(1).AddMilliseconds(-1);
                    // Without both shift times, this falls back to the whole of today, the same as
                    // the Today case.
                    if (shiftStart.HasValue && shiftEnd.HasValue)
                    {
                        // Daytime shift (end after start): whether now is during, before or after
                        // the shift, the range is today's shift. For example, 08:00–16:00 at 10:00
                        // or 18:00 gives today 08:00 to 16:00.
                        if (DateTime.Now.TimeOfDay > shiftStart && DateTime.Now.TimeOfDay < shiftEnd && shiftEnd > shiftStart)
                        {
                            fromDate = date1.AddMinutes(shiftStart.Value.TotalMinutes).ToLong();
                            toDate = date1.AddMinutes(shiftEnd.Value.TotalMinutes).ToLong();
                        }
                        else if (DateTime.Now.TimeOfDay < shiftStart && shiftEnd > shiftStart)
                        {
                            fromDate = date1.AddMinutes(shiftStart.Value.TotalMinutes).ToLong();
                            toDate = date1.AddMinutes(shiftEnd.Value.TotalMinutes).ToLong();
                        }
                        else if (DateTime.Now.TimeOfDay > shiftEnd && shiftEnd > shiftStart)
                        {
                            fromDate = date1.AddMinutes(shiftStart.Value.TotalMinutes).ToLong();
                            toDate = date1.AddMinutes(shiftEnd.Value.TotalMinutes).ToLong();
                        }
                        else if (DateTime.Now.TimeOfDay > shiftStart && DateTime.Now.TimeOfDay > shiftEnd && shiftEnd < shiftStart)
                        {
                            // Overnight shift already started. For example, 22:00–06:00 at 23:00
                            // gives today 22:00 to tomorrow 06:00.
                            fromDate = date1.AddMinutes(shiftStart.Value.TotalMinutes).ToLong();
                            toDate = date1.AddDays(1).AddMinutes(shiftEnd.Value.TotalMinutes).ToLong();
                        }
                        else if (DateTime.Now.TimeOfDay < shiftStart && DateTime.Now.TimeOfDay < shiftEnd && shiftEnd < shiftStart)
                        {
                            // Overnight shift started yesterday. At 03:00, a 22:00–06:00 shift
                            // gives yesterday 22:00 to today 06:00.
                            fromDate = date1.AddDays(-1).AddMinutes(shiftStart.Value.TotalMinutes).ToLong();
                            toDate = date1.AddMinutes(shiftEnd.Value.TotalMinutes).ToLong();
                        }
                        else if (DateTime.Now.TimeOfDay < shiftStart && DateTime.Now.TimeOfDay > shiftEnd && shiftEnd < shiftStart)
                        {
                            // Between an overnight shift's end and its next start, for example at
                            // 12:00, the range is the shift that last finished: yesterday 22:00 to
                            // today 06:00.
                            fromDate = date1.AddDays(-1).AddMinutes(shiftStart.Value.TotalMinutes).ToLong();
                            toDate = date1.AddMinutes(shiftEnd.Value.TotalMinutes).ToLong();
                        }
                    }
                    else
                    {
                        fromDate = date1.ToLong();
                        toDate = date2.ToLong();
                    }
                    // If now equals shiftStart or shiftEnd exactly, or the two times are equal, no
                    // branch matches and both values stay 0.
                    break;
            }
            return new FromToDate{FromDate = fromDate, ToDate = toDate};
        }
    }
}
