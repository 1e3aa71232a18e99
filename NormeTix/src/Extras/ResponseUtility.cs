using System;
using System.Collections.Generic;
using System.Linq;
using NormeTix.Extensions;
using NormeTix.Models;

namespace NormeTix.Extras
{
    public abstract class ResponseUtility
    {
        public class ResponseDurationOrDate
        {
            public long? ResponseDuration { get; set; }
            public long? ResponseDate { get; set; }
        }

        private static long AdjustResponseDurationByExcludedDays(long fromUnixTime, long responseDuration, List<PublicHoliday> publicHolidays, bool skipWeekend, bool skipPublicHoliday)
        {
            // Start from the unadjusted due date and push it past any excluded days it lands on
            var dueDate = fromUnixTime + responseDuration;
            var dueDateTime = TimeUtility.DateFromUnixTime(dueDate);

            while ((skipPublicHoliday && publicHolidays.Any(ph => TimeUtility.DateFromUnixTime(ph.Date).Date == dueDateTime.Date)) ||
                (skipWeekend && (dueDateTime.DayOfWeek == DayOfWeek.Saturday || dueDateTime.DayOfWeek == DayOfWeek.Sunday)))
            {
                dueDateTime = dueDateTime.AddDays(1);
            }

            dueDate = TimeUtility.UnixTimeFromDate(dueDateTime);

            return dueDate - fromUnixTime;
        }

        private static long AdjustResponseDurationByBusinessDays(long fromUnixTime, long responseDays, List<PublicHoliday> publicHolidays, bool skipWeekend, bool skipPublicHoliday)
        {
            var currentDateTime = TimeUtility.DateFromUnixTime(fromUnixTime);

            var daysToCompute = responseDays;

            while (daysToCompute > 0)
            {
                currentDateTime = currentDateTime.AddDays(1);

                var publicHoliday = publicHolidays.Any(ph => TimeUtility.DateFromUnixTime(ph.Date).Date == currentDateTime.Date);
                var weekend = currentDateTime.DayOfWeek == DayOfWeek.Saturday || currentDateTime.DayOfWeek == DayOfWeek.Sunday;

                if (!(skipWeekend && weekend) &&
                    !(skipPublicHoliday && publicHoliday))
                {
                    daysToCompute--;
                }
            }

            return TimeUtility.UnixTimeFromDate(currentDateTime) - fromUnixTime;
        }

        public static ResponseDurationOrDate ResponseTimeFromDate(Response response, long fromUnixTime, List<PublicHoliday> publicHolidays, bool adjustDaysOff)
        {
            if (response == null)
                return null;

            var skipWeekend = false;
            var skipPublicHoliday = false;

            switch ((DatabaseValue.ResponseUnit)response.ResponseUnit.Value)
            {
                case DatabaseValue.ResponseUnit.Hour:
                    {
                        return new ResponseDurationOrDate
                        {
                            ResponseDuration = response.ResponseValue.GetValueOrDefault() * TimeUtility.MillisecondsPerHour
                        };
                    }
                case DatabaseValue.ResponseUnit.Day:
                case DatabaseValue.ResponseUnit.Day_ExWeekend:
                case DatabaseValue.ResponseUnit.Day_ExPublicHoliday:
                case DatabaseValue.ResponseUnit.Day_ExWeekendExPublicHoliday:
                    {
                        long responseDuration = response.ResponseValue.GetValueOrDefault() * TimeUtility.MillisecondsPerDay;

                        if (response.ResponseUnit == (int?)DatabaseValue.ResponseUnit.Day_ExWeekend)
                        {
                            skipWeekend = true;
                        }
                        else if (response.ResponseUnit == (int?)DatabaseValue.ResponseUnit.Day_ExPublicHoliday)
                        {
                            skipPublicHoliday = true;
                        }
                        else if (response.ResponseUnit == (int?)DatabaseValue.ResponseUnit.Day_ExWeekendExPublicHoliday)
                        {
                            skipWeekend = true;
                            skipPublicHoliday = true;
                        }

                        if (adjustDaysOff)
                        {
                            responseDuration = AdjustResponseDurationByBusinessDays(fromUnixTime, response.ResponseValue.GetValueOrDefault(), publicHolidays, skipWeekend, skipPublicHoliday);
                        }

                        return new ResponseDurationOrDate
                        {
                            ResponseDuration = responseDuration
                        };
                    }
                case DatabaseValue.ResponseUnit.Week:
                case DatabaseValue.ResponseUnit.Week_ExWeekend:
                case DatabaseValue.ResponseUnit.Week_ExPublicHoliday:
                case DatabaseValue.ResponseUnit.Week_ExWeekendExPublicHoliday:
                    {
                        long responseDuration = response.ResponseValue.GetValueOrDefault() * 7 * TimeUtility.MillisecondsPerDay;

                        if (response.ResponseUnit == (int?)DatabaseValue.ResponseUnit.Week_ExWeekend)
                        {
                            skipWeekend = true;
                        }
                        else if (response.ResponseUnit == (int?)DatabaseValue.ResponseUnit.Week_ExPublicHoliday)
                        {
                            skipPublicHoliday = true;
                        }
                        else if (response.ResponseUnit == (int?)DatabaseValue.ResponseUnit.Week_ExWeekendExPublicHoliday)
                        {
                            skipWeekend = true;
                            skipPublicHoliday = true;
                        }

                        if (adjustDaysOff)
                        {
                            responseDuration = AdjustResponseDurationByExcludedDays(fromUnixTime, responseDuration, publicHolidays, skipWeekend, skipPublicHoliday);
                        }

                        return new ResponseDurationOrDate
                        {
                            ResponseDuration = responseDuration
                        };
                    }
                case DatabaseValue.ResponseUnit.Month:
                case DatabaseValue.ResponseUnit.Month_ExWeekend:
                case DatabaseValue.ResponseUnit.Month_ExPublicHoliday:
                case DatabaseValue.ResponseUnit.Month_ExWeekendExPublicHoliday:
                    {
                        var dueDate = fromUnixTime.AsUnixTime();
                        var responseDuration = (long)(dueDate.AddMonths((int)response.ResponseValue.GetValueOrDefault()) - dueDate).TotalMilliseconds;

                        if (response.ResponseUnit == (int?)DatabaseValue.ResponseUnit.Month_ExWeekend)
                        {
                            skipWeekend = true;
                        }
                        else if (response.ResponseUnit == (int?)DatabaseValue.ResponseUnit.Month_ExPublicHoliday)
                        {
                            skipPublicHoliday = true;
                        }
                        else if (response.ResponseUnit == (int?)DatabaseValue.ResponseUnit.Month_ExWeekendExPublicHoliday)
                        {
                            skipWeekend = true;
                            skipPublicHoliday = true;
                        }

                        if (adjustDaysOff)
                        {
                            responseDuration = AdjustResponseDurationByExcludedDays(fromUnixTime, responseDuration, publicHolidays, skipWeekend, skipPublicHoliday);
                        }

                        return new ResponseDurationOrDate
                        {
                            ResponseDuration = responseDuration
                        };
                    }
                case DatabaseValue.ResponseUnit.FixedDate:
                    {
                        if (response.ResponseDate != null)
                        {
                            return new ResponseDurationOrDate
                            {
                                ResponseDate = response.ResponseDate
                            };
                        }
                        break;
                    }
                case DatabaseValue.ResponseUnit.RelativeDate:
                    {
                        if (response.ResponseDate != null && response.ResponseDate > TimeUtility.UnixTimeLocal)
                        {
                            return new ResponseDurationOrDate
                            {
                                ResponseDate = response.ResponseDate
                            };
                        }
                        else if (response.ResponseDate != null)
                        {
                            DateTime? responseFixedDate = TimeUtility.DateFromUnixTime((long)response.ResponseDate);
                            var today = DateTime.Now;

                            if (responseFixedDate == null)
                            {
                                return null;
                            }

                            // if response.ResponseDate is month/day from previous year, move it up to match the existing year
                            if (((DateTime)responseFixedDate).Year < today.Year)
                            {
                                responseFixedDate = ((DateTime)responseFixedDate).AddYears(today.Year - ((DateTime)responseFixedDate).Year);
                            }

                            // if response.ResponseDate month/day has already passed, move it up to the same month/day in the following year
                            if (responseFixedDate < today)
                            {
                                responseFixedDate = ((DateTime)responseFixedDate).AddYears(1);
                            }

                            return new ResponseDurationOrDate
                            {
                                ResponseDate = responseFixedDate?.ToLong()
                            };
                        }
                        break;
                    }
            }

            return null;
        }
    }
}
