/*
 * Holds the state of one settings checkbox row: display text, an identifier, an on/off value, an
 * optional group name and sort order, and flags for user edits and disabled state. The generic
 * class does all the work, and the int class only fixes the identifier type. The group class
 * re-exposes its cell list typed to the int cell. The typed and interface views both read and
 * write the same base list through casts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels.CellViewModel
{
    public class SettingsCheckBoxCellViewModel : SettingsCheckBoxCellViewModel<int>, 
        ISettingsCheckBoxCellViewModel
    {
        public SettingsCheckBoxCellViewModel(string text, int id) : base(text, id)
        {

        }

        public SettingsCheckBoxCellViewModel(string text, int status, string group = "", int id = 0) : base(text, status, group, id)
        {

        }
    }

    //This is used for more generic types, as the ID may be a string value such as a datetime
    public class SettingsCheckBoxCellViewModel<T> : MvxViewModel, 
        ISettingsCheckBoxCellViewModel
    {
        public SettingsCheckBoxCellViewModel(string text, T id)
        {
            // This constructor leaves Value false and Group null, since neither is assigned here.
            _id = id;
            _text = text;
            _hasChanged = false;
        }

        public SettingsCheckBoxCellViewModel(string text, int status, string group = "", T id = default)
        {
            _id = id;
            _text = text;
            // Convert.ToBoolean maps any non-zero status to true and zero to false, so a status of
            // 2 gives a checked box.
            _value = Convert.ToBoolean(status);
            _group = group;
            // The fields are written directly, bypassing the Value setter, so a freshly built cell
            // does not count as changed.
            _hasChanged = false;
        }

       private int _sortOrder;
        public int SortOrder { get => _sortOrder; set => SetProperty(ref _sortOrder, value); }

        private T _id;
        public T Id { get => _id; set => SetProperty(ref _id, value); }

        private string _text;
        public string Text { get => _text; set => SetProperty(ref _text, value); }

        private bool _value;
        /// <summary>
        /// Every assignment marks the cell as changed, even one that repeats the current value.
        /// </summary>
        public bool Value { get => _value; set { SetProperty(ref _value, value); HasChanged = true; } }

        private string _group;
        public string Group { get => _group; set => SetProperty(ref _group, value); }

        private bool _hasChanged;
        //Changed by the user

        public bool HasChanged { get => _hasChanged; set => SetProperty(ref _hasChanged, value); }

        private bool _disabled;
        public bool Disabled { get => _disabled; set => SetProperty(ref _disabled, value); }

        public ICommand ToggleValueCommand => new MvxCommand(ToggleValue);

        public void ToggleValue()
        {
            // Only toggles through the command or this method are blocked while Disabled;
            // assigning Value directly still works.
            if (Disabled) { return; }
            Value = !Value;
            HasChanged = true;
        }
    }

    /// <summary>
    /// Fixes the group to int identifiers, wrapping the generic base list with casts in both
    /// directions.
    /// </summary>
    public class SettingsCheckBoxGroupViewModel : SettingsCheckBoxGroupViewModel<int>,
    ISettingsCheckBoxGroupViewModel
    {
        //Need to provide versions of these as the general version has been explicitly declared with another type.
        //We will then want an explicit overload to provide the specific type
        public new List<SettingsCheckBoxCellViewModel> AllSettings { get => base.AllSettings.Cast<SettingsCheckBoxCellViewModel>().ToList(); set => base.AllSettings = value.Cast<SettingsCheckBoxCellViewModel<int>>().ToList(); }
        /// <summary>
        /// Each get builds a new list through ToList, so adding to or removing from the returned
        /// list leaves the stored list unchanged; assign a list to replace it. Cast throws if an
        /// element is not the expected cell type.
        /// </summary>
        List<ISettingsCheckBoxCellViewModel> ISettingsCheckBoxGroupViewModel.AllSettings { get => AllSettings.Cast<ISettingsCheckBoxCellViewModel>().ToList(); set => AllSettings = value.Cast<SettingsCheckBoxCellViewModel>().ToList(); }
    }
}
