// Stand-in for Acr.UserDialogs: the answer to a date prompt.
using System;

namespace Acr.UserDialogs
{
    public class DatePromptResult : AbstractStandardDialogResult<DateTime>
    {
        public DatePromptResult(bool ok, DateTime selectedDate) : base(ok, selectedDate)
        {
        }

        public DateTime SelectedDate => Value;
    }
}
