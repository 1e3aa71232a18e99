// Stand-in for Acr.UserDialogs: what a time prompt asks.
using System;

namespace Acr.UserDialogs
{
    public class TimePromptConfig
    {
        public string Title { get; set; }
        public TimeSpan? SelectedTime { get; set; }
    }
}
