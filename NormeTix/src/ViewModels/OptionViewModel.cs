/*
 * Holds the state for a single-choice picker. OptionViewModel has a title and a list of
 * OptionItemViewModel entries, and each entry has a display name, a selected flag and an arbitrary
 * Tag. Choosing an entry clears the flag on every other entry, sets it on the chosen one and
 * raises OptionSelected with that entry. The no-option command raises the same event with a null
 * SelectedOption and leaves the flags as they are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Tag carries any caller object with the entry, and it comes back to listeners through the
    /// event args.
    /// </summary>
    public class OptionItemViewModel : MvxViewModel
    {
        #region Variables
        private string _name;
        private bool _selected;
        private object _tag;
        #endregion
        #region Properties
        public string Name { get { return _name; } set { SetProperty(ref _name, value); } }
        public bool Selected { get { return _selected; } set { SetProperty(ref _selected, value); } }
        public object Tag { get { return _tag; } set { SetProperty(ref _tag, value); } }
        #endregion
    }

    public class OptionViewModel : MvxViewModel
    {

        #region Variables
        private string _title;
        private List<OptionItemViewModel> _optionsList;
        #endregion
        #region Properties
        public string Title { get { return _title; } set { SetProperty(ref _title, value); } }
        public List<OptionItemViewModel> OptionsList { get { return _optionsList; } set { SetProperty(ref _optionsList, value); } }
        #endregion
        #region Events
        public event EventHandler<OptionViewModelOptionSelectedEventArgs> OptionSelected;
        #endregion
        #region Commands
        /// <summary>
        /// Each read of a command property builds a new command object.
        /// </summary>
        public ICommand OptionSelectedCommand => new MvxCommand<OptionItemViewModel>(OptionSelectedCommandAction);
        public void OptionSelectedCommandAction(OptionItemViewModel selected)
        {
            // The other entries are cleared before the chosen one is set, so the chosen entry ends
            // as the only one marked.
            this.OptionsList.Where(option => option != selected).ToList().ForEach(option => option.Selected = false);
            selected.Selected = true;
            this.OptionSelected?.Invoke(this, new OptionViewModelOptionSelectedEventArgs { SelectedOption = selected });
        }
        public ICommand NoOptionSelectedCommand => new MvxCommand(NoOptionSelectedCommandAction);
        public void NoOptionSelectedCommandAction()
        {
            // Listeners treat a null SelectedOption as "no choice made".
            this.OptionSelected?.Invoke(this, new OptionViewModelOptionSelectedEventArgs { SelectedOption = null });
        }
        #endregion

    }

    public class OptionViewModelOptionSelectedEventArgs : EventArgs
    {
        public OptionItemViewModel SelectedOption { get; set; }
    }

}
