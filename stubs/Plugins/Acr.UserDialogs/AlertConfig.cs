// Stand-in for Acr.UserDialogs: what an alert shows.
using System;

namespace Acr.UserDialogs
{
    public class AlertConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
        public Action OnAction { get; set; }
    }
}
