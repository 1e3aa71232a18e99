/*
 * Keeps the full list of checkbox setting cells in AllSettings and fills the bound Settings
 * collection from it when the group expands, emptying it when the group collapses.
 * ShowSettingsCommand runs this toggle under a loading dialog, flips Expanded, and then raises a
 * change for ExpandedIcon so the "+" or "-" glyph follows the new state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using NormeTix.Extensions;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels.CellViewModel
{
    public class SettingsCheckBoxGroupViewModel<T> : MvxViewModel, ISettingsCheckBoxGroupViewModel
    {
        private string _groupName;

        /// <summary>
        /// The getter builds a new list on each call, so editing the returned list leaves
        /// AllSettings unchanged. The setter casts every item, and any item that is not a
        /// SettingsCheckBoxCellViewModel&lt;T&gt; throws InvalidCastException.
        /// </summary>
        List<ISettingsCheckBoxCellViewModel> ISettingsCheckBoxGroupViewModel.AllSettings
        {
            get { return AllSettings.Cast<ISettingsCheckBoxCellViewModel>().ToList(); }
            set { AllSettings = value.Cast<SettingsCheckBoxCellViewModel<T>>().ToList(); }
        }

        private async Task ShowSettings()
        {
            using (var dialog = Mvx.IoCProvider.Resolve<IUserDialogs>().LoadingWithCatch("Loading"))
            {
                if (!Expanded)
                {
                    // actually expand
                    Settings.AddRange(AllSettings);
                }
                else
                {
                    // actually collapse
                    Settings.Clear();
                }

                // Expanded has no change notification, so the icon refresh below is what updates
                // the view.
                Expanded = !Expanded;
            }


            await RaisePropertyChanged(() => ExpandedIcon);
        }

        public ICommand ShowSettingsCommand
        {
            get
            {
                // Each read of the property creates a new command instance.
                return new MvxAsyncCommand(async () =>
                {
                    await ShowSettings();
                });
            }
        }

        public string GroupName
        {
            get { return _groupName; }
            set { SetProperty(ref _groupName, value); }
        }

        public bool Expanded { get; set; }

        public string ExpandedIcon
        {
            get
            {
                if (Expanded)
                {
                    return "-";
                }

                return "+";
            }
        }

        public List<SettingsCheckBoxCellViewModel<T>> AllSettings { get; set; }

        private MvxObservableCollection<SettingsCheckBoxCellViewModel<T>> _settings =
            new MvxObservableCollection<SettingsCheckBoxCellViewModel<T>>();

        public MvxObservableCollection<SettingsCheckBoxCellViewModel<T>> Settings
        {
            get { return _settings; }
            set => SetProperty(ref _settings, value);
        }
    }
}
