/*
 * Adds radio-style selection to the checkbox cell. Invoking the command sets Selected, which also
 * flags the cell as changed, and then raises RadioSelected for any subscriber.
 */
using MvvmCross.Commands;
using System;
using System.Windows.Input;

namespace NormeTix.ViewModels.CellViewModel
{
    public class SettingsCheckBoxAndRadioCellViewModel : SettingsCheckBoxCellViewModel,
        ISettingsCheckBoxCellViewModel
    {
        public SettingsCheckBoxAndRadioCellViewModel(string text, int status, string group = "", int id = 0) : base(text, status, group, id)
        {
        }

        public event EventHandler RadioSelected;

        public void RadioSelectedCommandAction()
        {
            Selected = true;
            // Selected is set before the event fires, so a handler already sees this cell as
            // selected and changed.
            RadioSelected?.Invoke(this, new EventArgs());
        }


        /// <summary>
        /// Each read of this property builds a new MvxCommand around the same action.
        /// </summary>
        public System.Windows.Input.ICommand RadioSelectedCommand => new MvxCommand(RadioSelectedCommandAction);
        bool _selected;
        /// <summary>
        /// HasChanged is set on every assignment, even when the value is the same and SetProperty
        /// raises no change.
        /// </summary>
        public bool Selected { get => _selected; set { SetProperty(ref _selected, value); HasChanged = true; } }

        bool _selectionEnabled;
        public bool SelectionEnabled { get => _selectionEnabled; set => SetProperty(ref _selectionEnabled, value); }


    }
}
