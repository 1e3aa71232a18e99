/*
 * Picks a default start time for a new timesheet entry: the end time of the latest time-span item
 * in the current shift window, or else the configured shift start.
 */
using static NormeTix.DatabaseValue;
using System;
using System.Threading.Tasks;
using NormeTix.Models;
using NormeTix.Data;
using static NormeTix.Constants;
using NormeTix.Data.DataServices.TimesheetItems;
using NormeTix.Extensions;
using Plugin.Permissions.Abstractions;
using MvvmCross.ViewModels;
using NormeTix.Data.DataServices.Settings;

namespace NormeTix.ViewModels
{
  public partial class TimesheetViewModel : MvxViewModel<TimesheetViewArguments, TimesheetViewResult>
  {
    private async Task<TimeSpan?> GetDefaultStartTime()
    {
      TimeSpan? shiftStart = await _dbSettingService.GetTimeSpan("ShiftStart", null);
      DateTime? shiftStartDate = null;
      if (shiftStart != null)
      {
        shiftStartDate = shiftStart.Value.ToDateTimeToday();
        // A shift start still ahead of now means the current shift began yesterday. For example, a
        // 22:00 start at 03:00 gives a window from yesterday 22:00 to today 22:00.
        if (shiftStart.Value > DateTime.Now.TimeOfDay)
        {
          shiftStartDate = shiftStartDate.Value.AddDays(-1.0);
        }
      }
      // Without a shift start setting, the window is today from midnight to the next midnight.
      TimesheetItem mostRecent = await _timesheetItemService.GetMostRecent(new TimesheetItemFilter
      {
        TimesheetTypeType = TimesheetTypeType.TimeSpan,
        TimesheetCreatedDateFrom = shiftStartDate ?? DateTime.Now.Date,
        TimesheetCreatedDateTo = shiftStartDate?.AddDays(1.0) ?? DateTime.Now.Date.AddDays(1.0)
      });
      // Only the time of day is kept, so the date of the end is dropped.
      TimeSpan? lastEndTime = mostRecent?.EndDate?.AsUnixTime().TimeOfDay;
      return lastEndTime ?? shiftStart;
    }
  }
}
