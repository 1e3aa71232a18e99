/*
 * Exposes the values a task's controls bind to and the flags that decide which of those controls
 * are shown. The value setters (CustomText, CustomBit, NullableBitValue, CustomNumber, CustomDate)
 * mostly share one path: store the backing field through SetProperty, create Action through
 * CreateAction if it is still null, copy the value onto Action, start SaveAfterDelay without
 * awaiting it, set Changed, and raise the dependent properties. NullableBitValue and CustomNumber
 * also reach into every group of _parentViewModel.TaskGroups so that other tasks re-run their
 * expressions. CustomNumberString and SelectedNullableBit act only as front ends that forward into
 * CustomNumber and NullableBitValue. The nested AssetUpdateDetails type turns one typed asset
 * field value into display text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using NormeTix.Extras;
using NormeTix.Models;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using SQLite;
using Statements.Models;
using AutoMapper;
using NormeTix.Extensions;

namespace NormeTix.ViewModels
{
    public abstract partial class TaskViewModel : MvxViewModel
    {
        /// <summary>
        /// Recomputed through IsTaskEnabled on every read, so the value is never cached.
        /// </summary>
        public bool TaskEnabled => IsTaskEnabled();

        public bool CanEditPhotos
        {
            get
            {
                return _canEditPhotos;
            }
            set
            {
                _canEditPhotos = value;
                // Pushes the permission down to each child, and each child's own setter passes it
                // on, so every descendant ends up with the same value.
                ChildTasks.ForEach(task => task.CanEditPhotos = value);
            }
        }

        //Expert Notified
        public bool ShowNotifyExpert => ((_task as InspectionTaskLog)?.Expert ?? false);
        /// <summary>
        /// The ShowNotifyExpert above is true only for an InspectionTaskLog whose Expert is set,
        /// and false for any other task type.
        /// </summary>
        public bool EnableNotifyExpert => _parentViewModel.TasksEnableNotifyExpert;

        //Photos
        public bool CanAddPhotos => _task.Photo;
        /// <summary>
        /// Needs the task's Photo flag first. After that, either the task is enabled and the parent
        /// allows the button, or photos already exist. For example, with Photo true, TaskEnabled
        /// false and one photo, this is true, ShowViewPhotoButton is true and ShowAddPhotoButton is
        /// false.
        /// </summary>
        public bool ShowPhotoButton => _task.Photo && ((TaskEnabled && _parentViewModel.TasksShowPhotoButton) || HasPhotos);
        public bool ShowViewPhotoButton => ShowPhotoButton && HasPhotos;
        /// <summary>
        /// Add is offered only while no photo exists yet and the task is editable.
        /// </summary>
        public bool ShowAddPhotoButton => ShowPhotoButton && !HasPhotos && CanEdit;

        //Job
        public bool ShowAddJobButton => ((_task as InspectionTaskLog)?.Job ?? false) && _parentViewModel.TasksShowJobButton && !HasJob;

        //Clear
        public bool ShowClearButton
        {
            get
            {
                // Requires all of the following: a date is set, FieldType equals 3, the parent
                // flag is on, the ReadOnly mode is 0 and the task is enabled.
                return (CustomDate != null && _task.FieldType == 3 && _parentViewModel.TasksShowClearButton && ReadOnly == 0 && TaskEnabled);
            }
        }

        //Child tasks
        public bool ShowTaskField => _childTasks == null ? true : _childTasks.Count == 0;
        /// <summary>
        /// Complements ShowTaskField. A null or empty child list shows the task's own field, and a
        /// list with one or more entries shows the children instead.
        /// </summary>
        public bool ShowTaskChildren => _childTasks != null ? _childTasks.Count > 0 : false;
        public bool ShowLinkButton
        {
            get
            {
                if (CustomText == null)
                {
                    // Text that has not been set can hold no link.
                    return false;
                }

                // Matches http, https, ftp or file followed by "://" and URL characters. The last
                // character may not be '.', ',', ';', '!', '?', ':' or ')', so trailing sentence
                // punctuation is left out of the match.
                string link = @"(https?|ftp|file)://[-a-zA-Z0-9+&@#/%?=~_|!:,.;]*[-a-zA-Z0-9+&@#/%=~_|]";

                Regex r = new Regex(link, RegexOptions.IgnoreCase);
                MatchCollection m = r.Matches(CustomText.ToLower());

                return m.Count > 0;
            }
        }

        public bool SpecialistWorkRequired
        {
            get
            {
                return _specialistWorkRequired;
            }
            set
            {

                // Set the value for the UI.  This immediately gets saved through the DataModel but isn't committed
                // until someone performs an action that saves the Job (and related tasklogs)
                SetProperty(ref _specialistWorkRequired, value);

                // Set the DataModel and TaskViewModel to use the new value
                if (Action == null)
                {
                    // Action is created lazily on the first write. Every value setter here repeats
                    // this check before it touches Action.
                    Action = CreateAction();
                }

                if (Action is InspectionAction iAction)
                {
                    // Only an InspectionAction carries this flag, so for other action types the
                    // value lives only in the view model.
                    iAction.SpecialistWorkRequired = value;
                }

                this.Changed = true;

                // If the selection has changed from original, we need to show it
                SpecialistWorkRequiredChanged = !(_originalSpecialistWorkRequired == _specialistWorkRequired);
            }
        }
        /// <summary>
        /// Set by the SpecialistWorkRequired setter to true whenever the value differs from
        /// _originalSpecialistWorkRequired. Toggling back to the original value sets it to false
        /// again.
        /// </summary>
        public bool SpecialistWorkRequiredChanged { get; set; }

        public bool HasJob => _job != null;
        /// <summary>
        /// Counts _actionPhotos directly, so the field has to be non-null before this is read.
        /// </summary>
        public bool HasPhotos => _actionPhotos.Count > 0;

        public string SignatureFilename
        {
            get
            {
                // A null or empty photo list means there is no signature file name.
                if (ActionPhotos.IsNullOrEmpty())
                {
                    return null;
                }

                // Only the first photo is used as the signature. The name is its _id or its
                // UniqueID, chosen by CommitPhotosImmediately, followed by FileExtension. For
                // example, _id 7 with FileExtension ".png" gives "7.png".
                if (CommitPhotosImmediately)
                {
                    return $"{ActionPhotos[0]._id}{ActionPhotos[0].FileExtension}";
                }
                else
                {
                    return $"{ActionPhotos[0].UniqueID}{ActionPhotos[0].FileExtension}";
                }
            }
        }
        public bool ShowDeleteSignatureButton
        {
            get
            {
                // Deleting needs an existing signature and a task that is both enabled and
                // editable.
                return HasPhotos && TaskEnabled && CanEdit;
            }
        }
        public string SignatureAddButtonTitle
        {
            get
            {
                // Uses the same condition as SignatureAddButtonColour, so the title and the colour
                // always switch together.
                return !TaskEnabled || !CanEdit ? "No Signature" : "Add Signature";
            }
        }
        public System.Drawing.Color SignatureAddButtonColour
        {
            get
            {
                return !TaskEnabled || !CanEdit ? System.Drawing.Color.Gray : Colour.Blue;
            }
        }

        public string ImageFilename
        {
            get
            {
                return _imageFileName;
            }
            set
            {
                SetProperty(ref _imageFileName, value);
            }
        }

        public bool IsChildOfAnotherTask { get; set; }

        //Expression evaluation methods
        public bool TaskVisible => !(_task?.Display ?? false) ^ EvaluateDisplayExpression() && !(ReadOnly == DatabaseValue.TaskReadOnlyMode.ReadOnlyHideEmpty && !ActionHasValue());

        /// <summary>
        /// True for any non-empty CalculationExpression.
        /// </summary>
        public bool IsCalculationExpression => !string.IsNullOrEmpty(_task.CalculationExpression);

        public bool SaveImmediately { get; set; }

        //
        // Methods used for displaying each type of component on the Views
        //

        public bool HasRowTitle
        {
            get
            {
                // True only for the VisibleRowHeader field type.
                return FieldType == DatabaseValue.TaskFieldType.VisibleRowHeader;
            }
        }

        // ADDING ANOTHER FIELD TYPE: You will need to add a case for your new field type to this method.  This method determines the value of this
        // setting for the UI
        // Note that this needs to exist on the Task AND the AssetUpdateDetails
        public DatabaseValue.TaskReadOnlyMode ReadOnly
        {
            get
            {
                return _readOnly;
                 
            }
            set
            {
                SetProperty(ref _readOnly, value);
                // TaskVisible reads ReadOnly. It evaluates as (!Display XOR
                // EvaluateDisplayExpression()) && !(ReadOnlyHideEmpty && no value). With Display
                // false, the task shows when the expression is false. With Display true, it shows
                // when the expression is true. In both cases it hides when the mode is
                // ReadOnlyHideEmpty and ActionHasValue() is false.
                RaisePropertyChanged(() => TaskVisible);
                // ShowClearButton also tests ReadOnly, so it is refreshed here as well.
                RaisePropertyChanged(()=>ShowClearButton);
            }
        }

        // ADDING ANOTHER FIELD TYPE: The other components a TextField has besides a label
        public string CustomText
        {
            get
            {
                return _customText;
            }
            set
            {
                SetProperty(ref _customText, value);

                // Check and possibly create the Action object
                if (Action == null)
                {
                    Action = CreateAction();
                }
                // ShowLinkButton scans CustomText, so it must be re-raised whenever the text
                // changes.
                RaisePropertyChanged(() => ShowLinkButton);
                // Map and save the property on the database
                Action.CustomText = value;
                ValueChanged?.Invoke(this, new EventArgs());
                // The save is started but not awaited, so the setter returns immediately. Text and
                // number fields pass 500 to SaveAfterDelay, while the bit-style fields pass 10.
                SaveAfterDelay(500).DoNotAwait();
                Changed = true;
                RaisePropertyChanged(() => TaskVisible);
            }
        }

        public bool? CustomBit
        {
            get
            {
                return _customBit;
            }
            set
            {

                // Check and possibly create the Action object
                SetProperty(ref _customBit, value);
                if (Action == null)
                {
                    Action = CreateAction();
                }
                if (value != Action.CustomBit)
                {
                    ValueChanged?.Invoke(this, new EventArgs());
                    SaveAfterDelay(10).DoNotAwait();
                }
                Action.CustomBit = value;

                Changed = true;
                RaisePropertyChanged(() => TaskVisible);
            }
        }

        public bool YesSelected
        {
           
            get
            {
                // The three Selected flags read Action.CustomNumber cast to int?: 1 means Yes, 0
                // means No and 2 means NA. The cast truncates, so 1.7 counts as Yes, and null
                // matches none of them.
                return ((int?)Action.CustomNumber == 1);
            }
        }
        public bool NoSelected
        {
           
            get
            {
                return ((int?)Action.CustomNumber == 0);
            }
        }
        public bool NASelected
        {
            
            get
            {
           
                return ((int?)Action.CustomNumber == 2);
            }
        }

        // ADDING ANOTHER FIELD TYPE: The other components a TroolbarField has besides a label
        public int NullableBitValue
        {
            get
            {
                return _nullableBitValue;
            }
            set
            {

                // Negative values are treated as no answer.
                SetProperty(ref _nullableBitValue, value);

                // Check and possibly create the Action object
                if (Action == null)
                {
                    Action = CreateAction();
                }

                // Map and save the property on the database
                Action.CustomNumber = value >= 0 ? value : (int?)null;
                // For example, -1 stores null on Action and 2 stores 2. _customNumber is then
                // written directly so the CustomNumber getter agrees, without running the
                // CustomNumber setter's own save and expression pass.
                _customNumber = Action.CustomNumber;

                ValueChanged?.Invoke(this, new EventArgs());
                SaveAfterDelay(10).DoNotAwait();
                // These computed answer flags and NullableBitString depend on the stored number,
                // so each one is raised.
                RaisePropertyChanged(() => YesSelected); 
                RaisePropertyChanged(() => NoSelected);
                RaisePropertyChanged(() => NASelected);
                RaisePropertyChanged(() => TaskVisible);
                RaisePropertyChanged(() => NullableBitString);
                foreach (TaskGroupViewModel taskGroup in _parentViewModel.TaskGroups)
                {
                    taskGroup.RaiseGroupVisibleChanged();
                    // Every group re-raises its visibility, and every other task in it re-derives
                    // its state from its expressions after this answer changes. This task itself
                    // is skipped.
                    taskGroup.Tasks.ForEach(t => { if (t != this) t.UpdateStateFromExpressions(); });
                }

                Changed = true;
            }
        }

        public EnumerationModel SelectedNullableBit
        {
            get
            {
                return _selectedNullableBit;
            }
            set
            {
                SetProperty(ref _selectedNullableBit, value);
                // Forwards the chosen option's Value into NullableBitValue, which runs that
                // setter's full save and re-evaluation path.
                this.NullableBitValue = value.Value;
            }
        }

        // ADDING ANOTHER FIELD TYPE: The other components a NumberField has besides a label
        public decimal? CustomNumber
        {
            get
            {
                return _customNumber;
            }
            set
            {
                SetProperty(ref _customNumber, value);

                // Check and possibly create the Action object
                if (Action == null)
                {
                    // Same lazy creation as the other value setters, so Action is non-null from
                    // here on.
                    Action = CreateAction();
                }

                // Map and save the property

                Action.CustomNumber = value;
                ValueChanged?.Invoke(this, new EventArgs());
                // CustomNumberString routes through here, so typed text reaches the save and the
                // expressions only after it parses.
                SaveAfterDelay(500).DoNotAwait();
                Changed = true;
                RaisePropertyChanged(() => TaskVisible);
                foreach (TaskGroupViewModel taskGroup in _parentViewModel.TaskGroups)
                {
                    taskGroup.RaiseGroupVisibleChanged();
                    taskGroup.Tasks.ForEach(t => {
                        // Every task in every group, including this one and each child task,
                        // re-evaluates its value expression with this task passed as the source.
                        t.EvaluateValueExpression(this, false);
                        t.ChildTasks?.ForEach(child => child.EvaluateValueExpression(this, false));
                    });

                }
            }
        }

        public string CustomNumberString
        {
            get
            {
                return _customNumberString;
            }
            set
            {
                SetProperty(ref _customNumberString, value);
                // Parse the decimal value
                if (string.IsNullOrWhiteSpace(value) || value.Trim() == "-")
                {
                    // Empty text, blank text or a lone "-" clears the number, so partial input of
                    // a negative value does not count as an entry.
                    CustomNumber = null;
                }
                else
                {
                    // Parsing uses the current culture. Text that fails to parse, such as "12a",
                    // leaves CustomNumber at its previous value while the string keeps the raw
                    // input. "12.5" sets 12.5 when '.' is the culture's decimal separator.
                    if (decimal.TryParse(value, out decimal parsed))
                    {
                        CustomNumber = parsed;
                    }
                }
                RaisePropertyChanged(() => TaskVisible);
            }
        }

        /// <summary>
        /// Null when _task is null or has no DecimalPlaces set.
        /// </summary>
        public int? DecimalPlaces => _task?.DecimalPlaces;

        public DateTime? CustomDate
        {
            get
            {
                return _customDate;
            }
            set
            {
                SetProperty<DateTime?>(ref _customDate, value);

                // Check and possibly create the Action object
                if (Action == null)
                {
                    Action = CreateAction();
                }

                // Map and save the property
                Action.CustomDate = TimeUtility.UnixTimeFromDate(value);
                // The date is stored on Action in the form TimeUtility.UnixTimeFromDate returns.
                // Unlike the other value setters, this one raises no ValueChanged event and runs
                // no expression pass over other tasks.
                SaveAfterDelay(500).DoNotAwait();
                Changed = true;
                RaisePropertyChanged(() => CustomDateString);
                RaisePropertyChanged(() => ShowClearButton);
                RaisePropertyChanged(() => TaskVisible);
            }
        }
        /// <summary>
        /// Format: day without a leading zero, abbreviated month name from the current culture,
        /// four-digit year, and 24-hour time.
        /// </summary>
        public string CustomDateString => _customDate == null ? null : _customDate.Value.ToString("d MMM yyyy HH:mm");

        // ADDING ANOTHER FIELD TYPE: The other components a ReferenceItemField has besides it's label
        public List<ICheckableViewModel> SelectedReferenceItems => this.SelectedReferenceItem == null ? this.ReferenceItems.Where(ri => ri.Checked).ToList() : new List<ICheckableViewModel>() { new CheckableViewModel() { ID = SelectedReferenceItem._id, Name = SelectedReferenceItem.Value, Checked = true } };
        /// <summary>
        /// Null when no single reference item is selected.
        /// </summary>
        public string CustomReferenceItemName => SelectedReferenceItem?.Value;

        // ADDING ANOTHER FIELD TYPE: The other components a ReferenceItemField has besides it's label
        public ICheckableViewModel[] ReferenceItemsChecked
        {
            get
            {
                // Collects the checked items in ReferenceItems order. This is the same filter that
                // CustomReferenceItemNames uses.
                var checkedReferenceItems = new List<ICheckableViewModel>();
                foreach (ICheckableViewModel referenceItem in this.ReferenceItems)
                {
                    if (referenceItem.Checked) checkedReferenceItems.Add(referenceItem);
                }
                return checkedReferenceItems.ToArray();
            }
        }
        public int? ReferenceParentID
        {
            get
            {
                return _referenceParentID;
            }
            set
            {
                SetProperty(ref _referenceParentID, value);
            }
        }

        /// <summary>
        /// Every value setter in this document sets this to true. Through SetProperty, a change
        /// notification is raised only when the value actually flips.
        /// </summary>
        public bool Changed
        {
            get
            {
                return _changed;
            }
            set
            {
                SetProperty(ref _changed, value);
            }
        }

        public List<int> ReferenceItemParentIDs
        {
            get
            {
                return _referenceItemParentIDs;
            }
            set
            {
                SetProperty(ref _referenceItemParentIDs, value);
            }
        }

        public List<TaskViewModel> ChildTasks
        {
            get
            {
                return _childTasks;
            }
            set
            {
                SetProperty(ref _childTasks, value);
            }
        }

        public bool ThumbnailDownloading
        {
            get
            {
                return _thumbnailDownloading;
            }
            set
            {
                SetProperty(ref _thumbnailDownloading, value);
                // ThumbnailNotDownloading is computed from this property, so it is notified
                // alongside it.
                RaisePropertyChanged(() => ThumbnailNotDownloading);
            }
        }
        public bool ThumbnailNotDownloading
        {
            get
            {
                return !ThumbnailDownloading;
            }
        }
        public float? DownloadProgress
        {
            get
            {
                return _downloadProgress;
            }
            set
            {
                SetProperty(ref _downloadProgress, value);
                // A null progress hides the indicator and yields an empty percentage. "P0"
                // multiplies by 100 with no decimals, so 0.42 shows as 42 in the culture's percent
                // format.
                RaisePropertyChanged(() => DownloadProgressPercentage);
                RaisePropertyChanged(() => DownloadProgressShowing);
            }
        }
        public bool DownloadProgressShowing => DownloadProgress != null;
        public string DownloadProgressPercentage
        {
            get
            {
                return _downloadProgress != null ? _downloadProgress.Value.ToString("P0") : "";
            }
        }
        /// <summary>
        /// Joins the names of checked items with ", ". No checked items gives an empty string.
        /// </summary>
        public string CustomReferenceItemNames => string.Join(", ", this.ReferenceItems.Where(ri => ri.Checked).Select(ri => ri.Name).ToList());

        public int TaskID => _task.TaskID;

        public Coordinate CustomLocation
        {
            get
            {
                return _customLocation;
            }
            set
            {
                SetProperty(ref _customLocation, value);
                RaisePropertyChanged(() => CustomLocationString);
            }
        }

        /// <summary>
        /// Writes Y before X, separated by ", ". A null coordinate gives an empty string rather
        /// than null.
        /// </summary>
        public string CustomLocationString => _customLocation == null ? string.Empty : $"{_customLocation?.Y}, {_customLocation?.X}";

        /// <summary>
        /// Describes one asset field update. Value renders whichever Custom property matches
        /// AssetDefinitionFieldType.
        /// </summary>
        public class AssetUpdateDetails
        {
            public Asset Asset { get; set; }
            public string AssetDefinitionFieldName { get; set; }
            public string AssetDefinitionDisplayName { get; set; }
            public DatabaseValue.DefinitionFieldType AssetDefinitionFieldType { get; set; }

            public string CustomText { get; set; }
            public decimal? CustomNumber { get; set; }
            public bool? CustomBit { get; set; }
            public DateTime? CustomDate { get; set; }
            public ReferenceItem ReferenceItem { get; set; }
            public List<ReferenceItem> ReferenceItems { get; set; }
            public List<AssetReferenceItem> AssetReferenceItems { get; set; }

            public string Value
            {
                get
                {

                    switch (AssetDefinitionFieldType)
                    {
                        case DatabaseValue.DefinitionFieldType.String:
                            {
                                return CustomText;
                            }
                        case DatabaseValue.DefinitionFieldType.Number:
                            {
                                // A cleared number, date or single selection renders as "Value
                                // Cleared", while String returns CustomText as is, even when it is
                                // null.
                                return CustomNumber != null ? CustomNumber.ToString() : "Value Cleared";
                            }
                        case DatabaseValue.DefinitionFieldType.Bit:
                            {
                                // Only true renders "Yes", so both null and false render "No".
                                return CustomBit == true ? "Yes" : "No";
                            }
                        case DatabaseValue.DefinitionFieldType.Datetime:
                            {
                                return  CustomDate != null ? CustomDate.Value.ToString("d MMM yyyy HH:mm") : "Value Cleared";
                            }
                        case DatabaseValue.DefinitionFieldType.SingleSelectDropDown:
                            {
                                return ReferenceItem != null ? ReferenceItem.Value : "Value Cleared";
                            }
                        case DatabaseValue.DefinitionFieldType.MultiSelectDropDown:
                            {
                                // Joins the Value of each item in the list with ", ".
                                return string.Join(", ", ReferenceItems.ConvertAll(ri => ri.Value));
                            }
                        default:
                            {
                                // Field types without a case render as an empty string.
                                return string.Empty;                
                            }
                    }
                }
            }
        }

    }
}
