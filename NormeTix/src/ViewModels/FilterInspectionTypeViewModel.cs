/*
 * Lets the user edit one surveillance inspection type's filter through three status flags:
 * scheduled, open and complete. Values are copied in at construction. After that, each flag setter
 * updates its field, writes the value back into the shared filter object, saves it under
 * InspectionTypeID and sets Changed.
 */
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Services;
using NormeTix.Settings;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using System.Windows.Input;

namespace NormeTix.ViewModels
{
    public class FilterInspectionTypeViewModel : MvxViewModel
    {
        SurveillanceInspectionTypeFilter _filter;
        ISettingsService _settingsService;

        bool _scheduled;
        bool _open;
        bool _complete;

        /// <summary>
        /// Flags go straight into the backing fields, so building the view model saves nothing and
        /// leaves Changed false.
        /// </summary>
        public FilterInspectionTypeViewModel(ISettingsService settingsService, SurveillanceInspectionTypeFilter filter)
        {
            _settingsService = settingsService;
            _filter = filter;
            Changed = false;

            InspectionTypeID = filter.InspectionTypeID;
            // AssetTypeName here holds the filter's inspection type name.
            AssetTypeName = filter.InspectionTypeName;
            CompanyName = filter.CompanyName;

            _scheduled = filter.Scheduled;
            _open = filter.Open;
            _complete = filter.Complete;
        }

        public int InspectionTypeID { get; set; }
        public string AssetTypeName { get; set; }
        public string CompanyName { get; set; }

        /// <summary>
        /// Later flag edits go to the new filter; current flag values are not reloaded from it.
        /// </summary>
        public void SetFilter(SurveillanceInspectionTypeFilter filter)
        {
            _filter = filter;
        }

        /// <summary>
        /// Resolves the app info service on every read and blocks on its device-size check to
        /// choose the short or full label.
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
        /// Returns a new command on each read; toggling goes through the setter, so it saves the
        /// setting and sets Changed.
        /// </summary>
        public ICommand ToggleScheduledCommand
        {
            get
            {
                return new MvxCommand(() => Scheduled = !Scheduled);
            }
        }

        public ICommand ToggleOpenCommand
        {
            get
            {
                return new MvxCommand(() => Open = !Open);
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
        /// Saves under the InspectionTypeID held when the setter runs; Changed turns true even if
        /// the value did not change.
        /// </summary>
        public bool Scheduled
        {
            get { return _scheduled; }
            set
            {
                SetProperty(ref _scheduled, value);
                _filter.Scheduled = _scheduled;
                Changed = true;
                _settingsService.SetScheduledInspectionTypeFilter(InspectionTypeID, value);
            }
        }

        public bool Open
        {
            get { return _open; }
            set
            {
                SetProperty(ref _open, value);
                _filter.Open = _open;
                Changed = true;
                _settingsService.SetOpenInspectionTypeFilter(InspectionTypeID, value);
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
                _settingsService.SetCompletedInspectionTypeFilter(InspectionTypeID, value);
            }
        }

        /// <summary>
        /// Only the flag setters set this; nothing here resets it.
        /// </summary>
        public bool Changed { get; private set; }
    }
}
