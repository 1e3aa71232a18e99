/*
 * Lets the user edit one asset type's inspection-list filter through four status flags: scheduled,
 * running, paused and complete. The constructor copies the filter's display fields and flags once.
 * After that, each flag setter updates its field, writes the value back into the shared filter
 * object, saves it through the settings service under AssetTypeID, and sets Changed.
 */
using System;
using System.Windows.Input;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Services;
using NormeTix.Settings;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    public class FilterAssetTypeViewModel : MvxViewModel
    {
        /// <summary>
        /// Every flag setter changes this object in place, so any other holder of the same instance
        /// sees edits at once.
        /// </summary>
        InspectionAssetTypeFilter _filter;
        ISettingsService _settingsService;

        bool _scheduled;
        bool _running;
        bool _paused;
        bool _complete;

        /// <summary>
        /// Flags are loaded straight into the backing fields rather than through the setters, so
        /// construction saves no settings and leaves Changed false.
        /// </summary>
        public FilterAssetTypeViewModel(ISettingsService settingsService, InspectionAssetTypeFilter filter)
        {
            _settingsService = settingsService;
            _filter = filter;
            Changed = false;

            AssetTypeID = filter.AssetTypeID;
            AssetTypeName = filter.AssetTypeName;
            Prefix = filter.Prefix;
            BackgroundColour = filter.BackgroundColour;
            ForegroundColour = filter.ForegroundColour;
            CompanyName = filter.CompanyName;

            _scheduled = filter.Scheduled;
            _running = filter.Running;
            _paused = filter.Paused;
            _complete = filter.Complete;
        }

        public int AssetTypeID { get; set; }
        public string AssetTypeName { get; set; }
        public string BackgroundColour { get; set; }
        public string ForegroundColour { get; set; }
        public string Prefix { get; set; }
        public string CompanyName { get; set; }

        /// <summary>
        /// Only changes where later flag edits are written; the shown flags and text fields are not
        /// reloaded from the new filter.
        /// </summary>
        public void SetFilter(InspectionAssetTypeFilter filter)
        {
            _filter = filter;
        }

        /// <summary>
        /// Resolves the app info service on each read and waits synchronously on the async device
        /// check to pick the short or full label.
        /// </summary>
        public String ScheduledText
        {
            get
            {
                if (Mvx.IoCProvider.Resolve<IAppInfoService>().IsSmallDevice().Result)
                {
                    return "Schd.";
                }
                return "Scheduled";
            }
        }

        /// <summary>
        /// Each read builds a new command, and the command flips the flag through its setter, so a
        /// toggle also saves the setting and sets Changed.
        /// </summary>
        public ICommand ToggleScheduledCommand
        {
            get
            {
                return new MvxCommand(() => Scheduled = !Scheduled);
            }
        }

        public ICommand ToggleRunningCommand
        {
            get
            {
                return new MvxCommand(() => Running = !Running);
            }
        }

        public ICommand TogglePausedCommand
        {
            get
            {
                return new MvxCommand(() => Paused = !Paused);
            }
        }

        public ICommand ToggleCompleteCommand
        {
            get
            {
                return new MvxCommand(() => Complete = !Complete);
            }
        }

        /// <summary>
        /// SetProperty updates the field and notifies bindings, then the filter gets the value,
        /// then it is saved under the AssetTypeID current at that moment. Changed becomes true on
        /// any assignment, even one that repeats the current value.
        /// </summary>
        public bool Scheduled
        {
            get { return _scheduled; }
            set
            {
                SetProperty(ref _scheduled, value);
                _filter.Scheduled = _scheduled;
                Changed = true;
                _settingsService.SetScheduledInspectionAssetTypeFilter(AssetTypeID, value);
            }
        }

        public bool Running
        {
            get { return _running; }
            set
            {
                SetProperty(ref _running, value);
                _filter.Running = _running;
                Changed = true;
                _settingsService.SetRunningInspectionAssetTypeFilter(AssetTypeID, value);
            }
        }

        public bool Paused
        {
            get { return _paused; }
            set
            {
                SetProperty(ref _paused, value);
                _filter.Paused = _paused;
                Changed = true;
                _settingsService.SetPausedInspectionAssetTypeFilter(AssetTypeID, value);
            }
        }

        public bool Complete
        {
            get { return _complete; }
            set
            {
                SetProperty(ref _complete, value);
                _filter.Complete = _complete;
                Changed = true;
                _settingsService.SetCompletedInspectionAssetTypeFilter(AssetTypeID, value);
            }
        }

        /// <summary>
        /// False from construction until a flag setter runs; nothing in this class resets it.
        /// </summary>
        public bool Changed { get; private set; }
    }
}
