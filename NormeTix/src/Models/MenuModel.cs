/*
 * Plain data for one menu entry: title, description, an icon enum value, and an async MvvmCross
 * command held in Navigate.
 */
using NormeTix.ViewLogic.Enumerations;
using MvvmCross.Commands;

namespace NormeTix.Models
{
    public class MenuModel
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public SettingItemIcon Image { get; set; }
        public IMvxAsyncCommand Navigate { get; set; }
    }
}
