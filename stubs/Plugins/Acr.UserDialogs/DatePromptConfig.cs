// Stand-in for Acr.UserDialogs: what a date prompt asks.
using System;

namespace Acr.UserDialogs
{
    public class DatePromptConfig
    {
        public string Title { get; set; }
        public DateTime? SelectedDate { get; set; }
        public DateTime? MinimumDate { get; set; }
        public DateTime? MaximumDate { get; set; }
        public bool IsCancellable { get; set; }
    }
}
