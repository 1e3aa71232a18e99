/*
 * Formats one timesheet count row from an optional title, a quantity or a minutes total, and a
 * unit into a single display string.
 */
using System.Windows.Input;

namespace NormeTix.ViewModels
{
    public class TimesheetCountViewModel : ITimesheetCountViewModel
    {
        public string Title { get; set; }

        public decimal? Quantity { get; set; }

        public int? Minutes { get; set; }

        public string Unit { get; set; }

        public ICommand TapAction { get; set; }

        /// <summary>
        /// Quantity takes precedence over Minutes. With "#.00", 0.5 gives ".50" and 12 gives
        /// "12.00". Minutes of 125 give "2:5", so the title "Hours" with unit "h" yields "Hours -
        /// 2:5 h".
        /// </summary>
        public string TitleAndCount => 
            $"{(string.IsNullOrWhiteSpace(Title) ? "" : $"{Title} - ")}" +
            $"{(Quantity is decimal q ? string.Format("{0:#.00}", q) : Minutes is int m ? $"{m / 60}:{m % 60}" : "")}" +
        $" {Unit}";
    }
}
