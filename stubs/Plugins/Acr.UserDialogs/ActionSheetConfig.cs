// Stand-in for Acr.UserDialogs: an action sheet's title and choices.
using System.Collections.Generic;

namespace Acr.UserDialogs
{
    public class ActionSheetConfig
    {
        public string Title { get; set; }
        public IList<ActionSheetOption> Options { get; set; } = new List<ActionSheetOption>();
        public ActionSheetOption Cancel { get; set; }
    }
}
