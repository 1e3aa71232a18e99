// Stand-in for Acr.UserDialogs: one choice of an action sheet.
using System;

namespace Acr.UserDialogs
{
    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action = null)
        {
            Text = text;
            Action = action;
        }

        public string Text { get; set; }
        public Action Action { get; set; }
    }
}
