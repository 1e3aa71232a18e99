/*
 * Supports the timesheet screen: picking a date, keeping local Ids in step with background sync,
 * filling and soft-deleting timesheets, and exposing bindable properties. The TimesheetDate and
 * Comments setters copy each new value into every TimesheetSectionViewModel, so the sections
 * always share the parent's date and comments. Delete marks records with Status 1 and writes them
 * to the repositories only when asked, but returns them either way so a caller can persist them
 * itself. A nested class holds the results of validation checks.
 */
using System;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using System.Data;
using Newtonsoft.Json;
using NormeTix.Services;
using Xamarin.Essentials;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;

namespace NormeTix.ViewModels {
    public partial class TimesheetViewModel : MvxViewModel<TimesheetViewArguments, TimesheetViewResult> {
        #region Commands
        /// <summary>
        /// Opens a cancellable date prompt that starts on the current TimesheetDate. On
        /// confirmation it sets TimesheetDate, which also updates each section, and then awaits
        /// each section's CalculateOtherTimesheetCounts one at a time.
        /// </summary>
        private async Task ChangeDateCommandAction() {
            _crashReportingService.RecordAction("TimesheetViewModel - ChangeDateCommandAction", "TimesheetViewModel");
            var datePromptCongifg = new DatePromptConfig() {
                IsCancellable = true,
                SelectedDate = TimesheetDate
            };
            // Planned resources may pick any date. For others, if today is the 10th, the range is
            // the 3rd through the 10th.
            if (!_isPlannedResource) {
                // today or 7 days ago
                datePromptCongifg.MaximumDate = DateTime.Now.Date;
                datePromptCongifg.MinimumDate = DateTime.Now.Date.AddDays(-7);
            }
            var result = await _userDialogService.DatePromptAsync(datePromptCongifg);
            // On cancel nothing changes and no counts are recalculated.
            if (result.Ok) {
                TimesheetDate = result.SelectedDate;
                // The date must already be set, because the setter has pushed it into every
                // section before its counts are recalculated.
                foreach (var ts in _timesheetSections) {
                    await ts.CalculateOtherTimesheetCounts();
                }
            }
        }
        #endregion

        #region Synchronization
        /// <summary>
        /// If a sync operation updates a local Id, we need to update our local copy here 
        /// </summary>
        /// <param name="message">Message about object which was updated</param>
        private void OnSyncMessage(LocalModels.SyncMessage message) {
            if (message.SyncMessageType == LocalModels.SyncMessage.MessageType.RecordUploaded) {
                SyncMessageRecordUploaded(message.RecordUploadDetails);
            }
        }

        /// <summary>
        /// Update local Ids when background sync
        /// </summary>
        /// <param name="e">Record that was updated</param>
        private void SyncMessageRecordUploaded(LocalModels.SyncMessage.SyncRecordUpload e) {
            // Returns early when the upload kept the same Id. A null message also returns here,
            // since both sides are then null.
            if (e?.OriginalId == e?.NewId)
                return;
            // Only uploads of Timesheet records matter to this view model.
            if (e?.Item.TableName == nameof(Timesheet)) {
                _crashReportingService.RecordAction(nameof(TimesheetViewModel) + " - " + nameof(SyncMessageRecordUploaded) + " - " + e?.Item?.TableName + ", " + e?.OriginalId + ", " + e?.NewId, new List<string> { nameof(TimesheetViewModel), nameof(OnSyncMessage) });
                //Update Timesheet
                if (!_timesheets.IsNullOrEmpty())
                    _timesheets.Where(ts => ts._id == e.OriginalId).ToList().ForEach(ts => ts._id = e.NewId);
                //BecauseTimesheetItems are saved with the timesheet, don't need to update TimesheetItems
            }
        }
        #endregion

        #region Save & Delete
        /// <summary>
        /// Set values in Timesheet.
        /// </summary>
        /// <param name="timesheet">Target Timesheet object</param>
        /// <param name="companyID">The current active company ID.</param>
        private void SetValuesInTimesheet(Timesheet timesheet, int companyID) {
            // The section without an AssetTypeId is treated as the global one. Its rate for
            // companyID is used, falling back to _defaultCompanyRate when there is no such section
            // or rate.
            var globalSection = _timesheetSections.FirstOrDefault<TimesheetSectionViewModel>(ts => ts.AssetTypeId == null);
            var companyRate = globalSection?.CompanyRates.FirstOrDefault(cr => cr.CompanyID == companyID) ?? _defaultCompanyRate;
            // Without a selected rate the timesheet is left entirely untouched, including its date
            // and comments.
            if (companyRate?.SelectedCompanyRate == null)
                return;
            // The date is stored through ToLong rather than as a DateTime.
            timesheet.CreatedDate = TimesheetDate.ToLong(); 
            timesheet.CompanyRateID = companyRate.SelectedCompanyRate._id;
            timesheet.Comments = Comments;
        }

        /// <summary>
        /// Soft-deletes the loaded timesheets and their active items by setting Status to 1. The
        /// in-memory objects change even when commitChanges is false; only the repository writes
        /// are skipped.
        /// </summary>
        public async Task<TimesheetSaveResult> Delete(bool commitChanges) {
            var result = new TimesheetSaveResult();
            if (!_timesheets.IsNullOrEmpty()) {
                _timesheets.ForEach(ts => ts.Status = 1);
                result.Timesheets.AddRange(_timesheets);
                if (commitChanges) {
                    await _timesheetRepository.UpdateAsync(_timesheets);
                }
                // The item lookup runs whether or not changes are committed, and it finds only
                // items that are still active and belong to these timesheets.
                var timesheetIds = _timesheets.ConvertAll(ts => ts._id);
                var timesheetItems = await _timesheetItemService.Repository.WhereAsync(item => timesheetIds.Contains(item.TimesheetID) && item.Status == (int)DatabaseValue.Status.Active);
                timesheetItems.ForEach(tsi => tsi.Status = 1);
                result.TimesheetItems.AddRange(timesheetItems);
                if (commitChanges) {
                    await _timesheetItemService.Repository.UpdateAsync(timesheetItems);
                }
            }
            // With no loaded timesheets, the result comes back empty and nothing is queried.
            return result;
        }
        #endregion

        #region Properties
        public bool Editable {
            get {
                return _editable;
            }
            set {
                SetProperty(ref _editable, value);
            }
        }
        public bool DateEditable {
            get {
                return _dateEditable;
            }
            set {
                SetProperty(ref _dateEditable, value);
            }
        }
        public DateTime TimesheetDate {
            get {
                return _timesheetDate;
            }
            set {
                // DisplayDate is derived from this value, so its change must be raised too.
                SetProperty(ref _timesheetDate, value);
                RaisePropertyChanged(() => DisplayDate);
                // Each section receives the same date. ToList iterates over a copy of the
                // collection.
                _timesheetSections.ToList().ForEach(ts => ts.TimesheetDate = value);
            }
        }

        public string DisplayDate {
            get {
                // The format comes from the company settings, so the same date can display
                // differently for each company.
                return _timesheetDate.ToString(LocalModels.CompanySettings.DateFormat);
            }
        }

        public string Comments {
            get {
                return _comments;
            }
            set {
                SetProperty(ref _comments, value);
                // Every section keeps its own copy of the comments.
                _timesheetSections.ToList().ForEach(ts => ts.Comments = value);
            }
        }

        public string TimesheetTitle {
            get {
                return _timesheetTitle;
            }
            set {
                SetProperty(ref _timesheetTitle, value);
            }
        }

        public bool ShowHeaderAndFooter {
            get {
                return _showHeaderAndFooter;
            }
            set {
                SetProperty(ref _showHeaderAndFooter, value);
            }
        }
        public ThreadSafeObservableCollection<TimesheetSectionViewModel> TimesheetSections {
            get {
                return _timesheetSections;
            }
            set {
                SetProperty(ref _timesheetSections, value);
            }
        }

        public bool HasWorkEffortSection {
            get {
                // Uses the same test as SetValuesInTimesheet uses to pick the global section: a
                // section with no AssetTypeId.
                return _timesheetSections.Any<TimesheetSectionViewModel>(section => section.AssetTypeId == null);
            }
        }
        #endregion

        #region Nested Classes
        /// <summary>
        /// Internal use only. Represents whether contained information is entered and/or valid.
        /// </summary>
        public class TimesheetViewModelValid {
            /// <summary>
            /// Wraps the view model whose contents are being validated. Every other property is
            /// filled in later by the caller.
            /// </summary>
            public TimesheetViewModelValid(TimesheetViewModel viewModel) {
                ViewModel = viewModel;
            }

            public TimesheetViewModel ViewModel { get; set; }
            /// <summary>
            /// True if there is enough information to save. Things like Title are not considered here. 
            /// </summary>
            public bool Valid { get; set; }
            /// <summary>
            /// Error message detailing why it is not valid to save.
            /// </summary>
            public string ValidationError { get; set; }
            /// <summary>
            /// Warnings about certain values ought not to be blank when a condition is met.
            /// </summary>
            public List<string> Warnings { get; set; }
            /// <summary>
            /// Each IsValid property is true unless the value exists and is blank. With TimeExists
            /// and TimeBlank both true it is false; with TimeExists false it is true whatever
            /// TimeBlank says.
            /// </summary>
            public bool TimeIsValid {
                get {
                    return (!TimeExists) || (!TimeBlank);
                }
            }
            public bool TimeExists { get; set; }
            public bool TimeBlank { get; set; }
            public bool QuantityIsValid {
                get {
                    return (!QuantityExists) || (!QuantityBlank);
                }
            }
            public bool QuantityExists { get; set; }
            public bool QuantityBlank { get; set; }
            public bool NumberIsValid {
                get {
                    return (!NumberExists) || (!NumberBlank);
                }
            }
            public bool NumberExists { get; set; }
            public bool NumberBlank { get; set; }
            /// <summary>
            /// Unlike the time, quantity and number checks, the resource validity is stored as its
            /// own dictionary, not computed from ResourcesExist and ResourcesBlank.
            /// </summary>
            public Dictionary<int, bool> ResourcesAreValid { get; set;}
            public Dictionary<int, bool> ResourcesExist { get; set; }
            public Dictionary<int, bool> ResourcesBlank { get; set; }
        }
        #endregion
    }
}
