/*
 * Holds a header/value pair and a centring flag, raising change notifications, and lets its owner
 * supply an async callback that the edit command runs with this item.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    public class EditJobViewHistoricalItemViewModel : MvxViewModel
    {
        private string _header;
        private string _value;
        private bool _centred;

        public int? Id { get; set; }

        public string UniqueId { get; set; }

        public string Header
        {
            get => _header;
            set => SetProperty(ref _header, value);
        }

        public string Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        public bool Centred
        {
            get => _centred;
            set => SetProperty(ref _centred, value);
        }

        /// <summary>
        /// The item passes itself in, so one handler can serve many items; if this is null, editing
        /// does nothing.
        /// </summary>
        public Func<EditJobViewHistoricalItemViewModel, Task> EditAction { get; set; }

        private async Task Edit()
        {
            if (EditAction != null)
                await EditAction(this);
        }

        /// <summary>
        /// Each read of this property builds a new command object.
        /// </summary>
        public ICommand EditCommand => new MvxAsyncCommand(Edit);
    }
}
