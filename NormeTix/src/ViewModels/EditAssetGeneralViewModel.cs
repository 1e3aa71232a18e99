/*
 * Backs the general tab of the asset editor. Prepare loads each editable value from the shared
 * EditAssetViewArguments through the same public setters the view uses, so loading also writes
 * every such value back into AssetDetails; the _initialized flag keeps that pass from marking the
 * asset changed. Core field definitions then set per-field visibility flags and labels. Derived
 * properties such as ShowDisposalFields, ShowRemainingLife, RemainingLife and SelectedRisk are
 * raised by the setters they depend on. Picker, date and scan commands only assign properties, so
 * all write-back happens inside setters, and properties that read _parameter are only usable once
 * Prepare has run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using static System.String;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Edits one asset's general details. Every editable setter writes straight back into the
    /// shared _parameter.AssetDetails object, so other tabs holding the same arguments see changes
    /// at once.
    /// </summary>
    public class EditAssetGeneralViewModel : MvxViewModel<EditAssetViewArguments>, IAssetTabViewModel
    {
        /// <summary>
        /// Raised with Valid false and a Delay by ShowValidation, and with Valid true by
        /// HideValidation. It fires whether or not the validation state changed, including from the
        /// ConditionDate setter while Prepare is loading values.
        /// </summary>
        public event EventHandler<ValidationEventArgs> Validated;

        /// <summary>
        /// Both services come from the container. Nothing else is set up here: the asset data only
        /// arrives in Prepare.
        /// </summary>
        public EditAssetGeneralViewModel(ICrashReportingService crashReportingService, IBarcodeScannerService barcodeScannerService)
        {
            _crashReportingService = crashReportingService;
            // Records a breadcrumb each time an instance is built, before any asset data is known.
            _crashReportingService.RecordAction("EditAssetGeneralViewModel");

            _barcodeScannerService = barcodeScannerService;
        }

        /// <summary>
        /// The order of steps matters. _initialized stays false while the setters below run, so
        /// loading values does not set _parameter.Changed. It becomes true only at the very end.
        /// </summary>
        public override void Prepare(EditAssetViewArguments parameter)
        {
            // This must be reset before any setter runs. If the same view model is prepared twice,
            // the load would otherwise count as a user edit.
            _initialized = false;

            _parameter = parameter;

            // Clears a message shown by an earlier preparation. InvalidField and InvalidMessage
            // keep their old values, and no Validated event is raised here.
            InvalidDisplayed = false;

            // Because the setter writes back, a null Code or Barcode in AssetDetails becomes an
            // empty string as soon as Prepare runs.
            AssetCode = _parameter.AssetDetails.Code ?? Empty;
            AssetBarcode = _parameter.AssetDetails.Barcode ?? Empty;
            // A missing name falls back to the asset type's name prefix, then to an empty string.
            // Once initialized, this value is written back into AssetDetails.Name.
            AssetName = _parameter.AssetDetails.Name ?? _parameter.AssetDetails.AssetTypeNamePrefix ?? Empty;

            // The stored Unix time is converted to a DateTime? here and converted back by the
            // setter, so AssetDetails.ConstructionDate is rewritten through TimeUtility during
            // loading.
            ConstructionDate = TimeUtility.DateFromUnixTime(_parameter.AssetDetails.ConstructionDate);
            ConstructionCost = _parameter.AssetDetails.ConstructionCost;

            // Same round trip as the construction date. The disposal setter refreshes only the
            // disposal text and placeholder, not remaining life.
            DisposalDate = TimeUtility.DateFromUnixTime(_parameter.AssetDetails.DisposalDate);
            DisposalCost = _parameter.AssetDetails.DisposalCost;

            // Null notes and alert notes are also written back as empty strings.
            Notes = _parameter.AssetDetails.Notes ?? Empty;
            AlertNotes = _parameter.AssetDetails.AlertNotes ?? Empty;

            // Asset type name and prefix are display only: their setters neither write into
            // AssetDetails nor flag a change.
            AssetTypeName = _parameter.AssetDetails.AssetTypeName ?? Empty;
            AssetTypePrefix = _parameter.AssetDetails.AssetTypePrefix ?? Empty;

            // A blank colour string uses the fixed defaults. Anything else goes to
            // ColorConverters.FromHex as it stands.
            AssetTypeForegroundColour = IsNullOrWhiteSpace(_parameter.AssetDetails.AssetTypeForegroundColour) ? Colour.White : ColorConverters.FromHex(_parameter.AssetDetails.AssetTypeForegroundColour);
            // Colour.NormeTixGreen is the fallback background when no colour string is stored.
            AssetTypeBackgroundColour = IsNullOrWhiteSpace(_parameter.AssetDetails.AssetTypeBackgroundColour) ? Colour.NormeTixGreen : ColorConverters.FromHex(_parameter.AssetDetails.AssetTypeBackgroundColour);

            // The pickers bind to these array copies. The Find calls below search the original
            // _parameter lists, which hold the same items, so sorting does not change what they
            // match.
            Classifications = _parameter.Classifications.ToArray();
            Stages = _parameter.Stages.ToArray();
            // Only criticalities and conditions are sorted by SortOrder. The other lists keep the
            // order they were given in.
            Criticalities = parameter.Criticalities.OrderBy(ac => ac.SortOrder).ToArray();
            Conditions = parameter.Conditions.OrderBy(ac => ac.SortOrder).ToArray();
            Units = _parameter.Units.ToArray();
            // Risks is filled before the criticality and condition selections below, because their
            // setters raise SelectedRisk, whose getter reads Risks.
            Risks = _parameter.Risks.ToArray();

            // Find returns null when no item has a matching id, which leaves the picker empty. The
            // setter then writes a null ID back into AssetDetails.
            SelectedClassification = _parameter.Classifications.Find(c => c._id == _parameter.AssetDetails.ClassificationID);
            // Stages are matched on Value, not on an id, and Value is also what the setter stores
            // in AssetDetails.Stage.
            SelectedStage = _parameter.Stages.Find(s => s.Value == _parameter.AssetDetails.Stage);

            // Its setter raises SelectedRisk. The risk is only complete once the condition below
            // is set as well.
            SelectedCriticality = _parameter.Criticalities.Find(c => c._id == _parameter.AssetDetails.AssetCriticalityID);

            // Without an AssetTypeIDsToEditStage list, stage editing is off.
            _editStagePermission = _parameter.AssetTypeIDsToEditStage?.Contains(_parameter.AssetTypeID) ?? false;

            // The stored condition date is read before SelectedCondition is set. That setter fills
            // in today's date when ConditionDate is still null, and writes it into
            // AssetDetails.ConditionDate.
            var conditionDate = _parameter.AssetDetails.ConditionDate;
            SelectedCondition = parameter.Conditions.Find(c => c._id == _parameter.AssetDetails.AssetConditionID);

            // Quantity has no text wrapper and is bound as a decimal? directly.
            Quantity = _parameter.AssetDetails.Quantity;
            // A UnitID with no matching unit leaves SelectedUnit null and writes a null UnitID
            // back.
            SelectedUnit = _parameter.Units.Find(c => c._id == _parameter.AssetDetails.UnitID);
            // This runs after SelectedCondition, so the stored date (or null) replaces any today's
            // date that setter supplied during loading.
            ConditionDate = conditionDate == null ? (DateTime?)null : TimeUtility.DateFromUnixTime(conditionDate);

            // A new asset (no AssetID) can always be edited. An existing one can be edited only
            // when its type is in AssetTypeIDsToEdit.
            CanEdit = _parameter.AssetID == null || (_parameter.AssetTypeIDsToEdit?.Contains(_parameter.AssetTypeID) ?? false);

            // Field visibility flags and labels start as false and null. Only fields listed in
            // CoreFields are switched on.
            SetFieldDisplayFromDefinitions(_parameter.AssetDetails.CoreFields);

            // ShowRemainingLife and RemainingLife read AssetDetails directly, so they are raised
            // here once more after all fields are loaded.
            RaisePropertyChanged(() => ShowRemainingLife);
            // RemainingLife is raised as well because its getter depends on the same AssetDetails
            // values as ShowRemainingLife.
            RaisePropertyChanged(() => RemainingLife);

            // From here on, any setter sets Changed, including the SelectedCondition setter
            // filling in today's condition date. If Prepare throws before this line, _initialized
            // stays false and later edits are not flagged.
            _initialized = true;
        }

        /// <summary>
        /// Maps each core field definition to its visibility flag and label by matching FieldName
        /// against the AssetDetails property names. Unknown names are ignored. If a name appears
        /// twice, the last entry wins. CoreFields must not be null.
        /// </summary>
        private void SetFieldDisplayFromDefinitions(List<Models.Composite.AssetAttribute> coreFields)
        {
            // Flags are only ever set here, never reset, so a field absent from coreFields keeps
            // whatever value it held before this call.
            foreach (var definition in coreFields)
            {
                // Matching is an exact, case-sensitive comparison against the AssetDetails
                // property names produced by nameof. Renaming one of those properties changes the
                // FieldName string expected for it.
                switch (definition.FieldName)
                {
                    // nameof yields only the final identifier, so this case matches the plain
                    // string "Code", not a qualified path.
                    case nameof(_parameter.AssetDetails.Code):
                        CodeDefinitionVisible = definition.Display;
                        CodeDefinitionDisplayName = definition.DisplayName;
                        break;
                    case nameof(_parameter.AssetDetails.Barcode):
                        BarcodeDefinitionVisible = definition.Display;
                        BarcodeDefinitionDisplayName = definition.DisplayName;
                        break;
                    case nameof(_parameter.AssetDetails.Name):
                        NameDefinitionVisible = definition.Display;
                        NameDefinitionDisplayName = definition.DisplayName;
                        break;
                    case nameof(_parameter.AssetDetails.Stage):
                        StageDefinitionVisible = definition.Display;
                        StageDefinitionDisplayName = definition.DisplayName;
                        break;
                    // This visibility setter also raises ConstructionDetailsVisible, and the label
                    // setter of the next case raises ConstructionCostTitle.
                    case nameof(_parameter.AssetDetails.ConstructionDate):
                        ConstructionDateDefinitionVisible = definition.Display;
                        ConstructionDateDefinitionDisplayName = definition.DisplayName;
                        break;
                    case nameof(_parameter.AssetDetails.ConstructionCost):
                        ConstructionCostDefinitionVisible = definition.Display;
                        ConstructionCostDefinitionDisplayName = definition.DisplayName;
                        break;
                    // Both disposal visibility setters raise ShowDisposalFields, which also needs
                    // the selected stage to be 3.
                    case nameof(_parameter.AssetDetails.DisposalDate):
                        DisposalDateDefinitionVisible = definition.Display;
                        DisposalDateDefinitionDisplayName = definition.DisplayName;
                        break;
                    case nameof(_parameter.AssetDetails.DisposalCost):
                        DisposalCostDefinitionVisible = definition.Display;
                        DisposalCostDefinitionDisplayName = definition.DisplayName;
                        break;
                    // Its visibility setter raises ShowClassification, which still hides the field
                    // for linear assets.
                    case nameof(_parameter.AssetDetails.ClassificationID):
                        ClassificationDefinitionVisible = definition.Display;
                        ClassificationDefinitionDisplayName = definition.DisplayName;
                        break;
                    // Useful life has no label of its own. It only controls whether remaining life
                    // is shown.
                    case nameof(_parameter.AssetDetails.UsefulLife):
                        UsefulLifeDefinitionVisible = definition.Display;
                        break;
                    case nameof(_parameter.AssetDetails.AssetCriticalityID):
                        CriticalityDefinitionVisible = definition.Display;
                        CriticalityDefinitionDisplayName = definition.DisplayName;
                        break;
                    case nameof(_parameter.AssetDetails.AssetConditionID):
                        ConditionDefinitionVisible = definition.Display;
                        ConditionDefinitionDisplayName = definition.DisplayName;
                        break;
                    case nameof(_parameter.AssetDetails.ConditionDate):
                        ConditionDateDefinitionVisible = definition.Display;
                        ConditionDateDefinitionDisplayName = definition.DisplayName;
                        break;
                    // Quantity and unit visibility each raise QuantityUnitVisible, so the row
                    // shows if either one is on.
                    case nameof(_parameter.AssetDetails.Quantity):
                        QuantityDefinitionVisible = definition.Display;
                        QuantityDefinitionDisplayName = definition.DisplayName;
                        break;
                    case nameof(_parameter.AssetDetails.UnitID):
                        UnitDefinitionVisible = definition.Display;
                        UnitDefinitionDisplayName = definition.DisplayName;
                        break;
                    // Only visibility and label are set for risk. The risk value itself is derived
                    // as SelectedRisk from condition and criticality.
                    case nameof(_parameter.AssetDetails.AssetRiskID):
                        RiskDefinitionVisible = definition.Display;
                        RiskDefinitionDisplayName = definition.DisplayName;
                        break;
                    case nameof(_parameter.AssetDetails.Notes):
                        NotesDefinitionVisible = definition.Display;
                        NotesDefinitionDisplayName = definition.DisplayName;
                        break;
                    case nameof(_parameter.AssetDetails.AlertNotes):
                        AlertNotesDefinitionVisible = definition.Display;
                        AlertNotesDefinitionDisplayName = definition.DisplayName;
                        break;
                }
            }
        }

        /// <summary>
        /// A cancelled prompt leaves the date as it was. Taking .Date drops any time part, so the
        /// stored Unix time is midnight.
        /// </summary>
        private async Task ConstructionDatePickerOpen()
        {
            // The second argument passes the class name alongside the action text.
            _crashReportingService.RecordAction("EditAssetGeneralViewModel - ConstructionDatePickerOpen", nameof(EditAssetGeneralViewModel));

            // IUserDialogs is resolved from the MvvmCross container on each call. The prompt opens
            // on the current date, or with no date when ConstructionDate is null.
            var result = await Mvx.IoCProvider.Resolve<IUserDialogs>()
                .DatePromptAsync("Construction Date", ConstructionDate?.Date);

            // Ok is false when the user dismisses the prompt.
            if (result.Ok)
            {
                // The setter converts to Unix time, flags Changed and refreshes the date text, the
                // placeholder and remaining life.
                ConstructionDate = result.Value.Date;
            }
        }

        /// <summary>
        /// Works like ConstructionDatePickerOpen. Accepting sets DisposalDate, whose setter
        /// refreshes only the disposal text and placeholder.
        /// </summary>
        private async Task DisposalDatePickerOpen()
        {
            _crashReportingService.RecordAction("EditAssetGeneralViewModel - DisposalDatePickerOpen", nameof(EditAssetGeneralViewModel));

            var result = await Mvx.IoCProvider.Resolve<IUserDialogs>()
                .DatePromptAsync("Disposal Date", DisposalDate?.Date);

            if (result.Ok)
            {
                DisposalDate = result.Value.Date;
            }
        }

        /// <summary>
        /// There is no await here, so the method finishes synchronously. It returns Task only to
        /// fit MvxAsyncCommand&lt;AssetCondition&gt;.
        /// </summary>
        public async Task ConditionSelected(AssetCondition assetCondition)
        {
            // A null selection logs an empty id through the null-conditional.
            _crashReportingService.RecordAction($"{nameof(EditAssetGeneralViewModel)} - {nameof(ConditionSelected)}" +
                                                $" - {assetCondition?._id}", nameof(EditAssetGeneralViewModel));

            // When no condition date is set yet, a non-null condition also sets today's date, and
            // that setter hides any validation message.
            SelectedCondition = assetCondition;
        }

        /// <summary>
        /// Same pattern as ConditionSelected. The unit setter writes UnitID and flags Changed, with
        /// no other side effects.
        /// </summary>
        public async Task UnitSelected(Unit unit)
        {
            _crashReportingService.RecordAction($"{nameof(EditAssetGeneralViewModel)} - {nameof(UnitSelected)}" +
                                                $" - {unit?._id}", nameof(EditAssetGeneralViewModel));

            SelectedUnit = unit;
        }
        
        /// <summary>
        /// Accepting a date goes through the ConditionDate setter, which also hides any validation
        /// message.
        /// </summary>
        private async Task ConditionDatePicker()
        {
            _crashReportingService.RecordAction("EditAssetGeneralViewModel - ConditionDatePicker", nameof(EditAssetGeneralViewModel));

            var result = await Mvx.IoCProvider.Resolve<IUserDialogs>()
                .DatePromptAsync("Condition Date", ConditionDate?.Date);

            if (result.Ok)
            {
                ConditionDate = result.Value.Date;
            }
        }
        
        /// <summary>
        /// The criticality setter raises SelectedRisk, so the risk shown updates with the new pair.
        /// </summary>
        public async Task CriticalitySelected(AssetCriticality assetCriticality)
        {
            _crashReportingService.RecordAction($"{nameof(EditAssetGeneralViewModel)} - {nameof(CriticalitySelected)}" +
                                                $" - {assetCriticality?._id}", nameof(EditAssetGeneralViewModel));

            SelectedCriticality = assetCriticality;
        }

        /// <summary>
        /// Classification is one of the three validated fields, so choosing one hides any message
        /// at once, even a message about a different field.
        /// </summary>
        public async Task ClassificationSelected(Classification classification)
        {
            _crashReportingService.RecordAction($"{nameof(EditAssetGeneralViewModel)} - {nameof(ClassificationSelected)}" +
                                                $" - {classification?._id}", nameof(EditAssetGeneralViewModel));

            SelectedClassification = classification;
            // HideValidation raises Validated with Valid true even when nothing was shown.
            HideValidation();
        }

        /// <summary>
        /// The stage is logged with its own string form, not an id.
        /// </summary>
        public async Task StageSelected(EnumerationModel stage)
        {
            _crashReportingService.RecordAction($"{nameof(EditAssetGeneralViewModel)} - {nameof(StageSelected)}" +
                                                $" - {stage}", nameof(EditAssetGeneralViewModel));

            // The stage setter raises ShowDisposalFields, so choosing stage 3 can reveal the
            // disposal section.
            SelectedStage = stage;
            HideValidation();
        }

        /// <summary>
        /// The fields ShowValidation can mark as invalid. Each one also hides validation when it is
        /// edited: classification and stage through their selection handlers, the condition date
        /// through its setter.
        /// </summary>
        public enum Field
        {
            Classification,
            Stage,
            ConditionDate,
        }

        /// <summary>
        /// Records which field is invalid and its message, then tells listeners. The delay is
        /// passed through unchanged in the event arguments.
        /// </summary>
        public void ShowValidation(Field invalidField, string invalidMessage, int delay)
        {
            // InvalidField and InvalidMessage stay set after HideValidation. Only InvalidDisplayed
            // is cleared there.
            InvalidField = invalidField;
            InvalidMessage = invalidMessage;

            // This flag is what the view binds to show the message. The event below lets the host
            // react as well.
            InvalidDisplayed = true;

            Validated?.Invoke(this, new ValidationEventArgs
            {
                Delay = delay,
                Valid = false
            });
        }

        /// <summary>
        /// Also runs whenever classification, stage or condition date changes, so a shown message
        /// clears as soon as the user edits one of those fields.
        /// </summary>
        public void HideValidation()
        {
            // The field and message are kept, so showing the same message again needs only another
            // ShowValidation call.
            InvalidDisplayed = false;

            Validated?.Invoke(this, new ValidationEventArgs
            {
                Valid = true
            });
        }

        /// <summary>
        /// An empty or whitespace scan result, such as a cancelled scan, keeps the current barcode.
        /// </summary>
        private async Task ScanBarcode()
        {
            // The service result is used only when it has non-blank text.
            var barcode = await _barcodeScannerService.ScanBarcode();

            if (!IsNullOrWhiteSpace(barcode))
            {
                // The setter writes the scanned text into AssetDetails.Barcode and flags Changed.
                AssetBarcode = barcode;
            }
        }

        /// <summary>
        /// Each read of a command property builds a new command instance.
        /// </summary>
        public ICommand ScanBarcodeCommand => new MvxAsyncCommand(ScanBarcode);

        public ICommand ClassificationSelectedCommand => new MvxAsyncCommand<Classification>(ClassificationSelected);
        public ICommand StageSelectedCommand => new MvxAsyncCommand<EnumerationModel>(StageSelected);
        public ICommand CriticalitySelectedCommand => new MvxAsyncCommand<AssetCriticality>(CriticalitySelected);
        public ICommand ConditionSelectedCommand => new MvxAsyncCommand<AssetCondition>(ConditionSelected);
        public ICommand UnitSelectedCommand => new MvxAsyncCommand<Unit>(UnitSelected);
        
        public ICommand DisposalDatePickerOpenCommand => new MvxAsyncCommand(DisposalDatePickerOpen);

        /// <summary>
        /// Setting null goes through the setter, so AssetDetails.DisposalDate receives the
        /// converted null value and the placeholder shows again.
        /// </summary>
        public ICommand ClearDisposalDateCommand => new MvxCommand(() => DisposalDate = null);

        public ICommand ConstructionDatePickerOpenCommand => new MvxAsyncCommand(ConstructionDatePickerOpen);

        /// <summary>
        /// Clearing also refreshes ShowRemainingLife and RemainingLife, because both depend on the
        /// construction date.
        /// </summary>
        public ICommand ClearConstructionDateCommand => new MvxCommand(() => ConstructionDate = null);

        public ICommand ConditionDatePickerCommand => new MvxAsyncCommand(ConditionDatePicker);

        /// <summary>
        /// Clearing the date hides any validation message but keeps SelectedCondition. Choosing a
        /// condition again then fills in today's date.
        /// </summary>
        public ICommand ClearConditionDateCommand => new MvxCommand(() => ConditionDate = null);

        /// <summary>
        /// CanEditStage and ScanAssetEnabled depend on this value, so they are raised here.
        /// </summary>
        public bool CanEdit
        {
            // Set only in Prepare, from the asset id and the editable type list.
            get => _canEdit;
            set
            {
                // SetProperty raises only when the value differs, but the two dependants below are
                // raised on every set.
                SetProperty(ref _canEdit, value);
                RaisePropertyChanged(() => CanEditStage);
                RaisePropertyChanged(() => ScanAssetEnabled);
            }
        }

        /// <summary>
        /// Both parts are fixed during Prepare, so this changes only when CanEdit is set again.
        /// </summary>
        public bool CanEditStage => CanEdit && _editStagePermission;

        /// <summary>
        /// Reads _parameter, so it throws if a binding reads it before Prepare.
        /// </summary>
        public bool ScanAssetEnabled => CanEdit && _parameter.EnableScanBarcode;

        public string AssetCode
        {
            get => _assetCode;
            set
            {
                SetProperty(ref _assetCode, value);
                // The write-back runs on every set, even when SetProperty found the value
                // unchanged.
                _parameter.AssetDetails.Code = _assetCode;
                // The |= means a setter only ever sets Changed to true, and only after Prepare has
                // finished. It never clears a change flagged earlier.
                _parameter.Changed |= _initialized;
            }
        }

        public string AssetBarcode
        {
            get => _assetBarcode;
            set
            {
                SetProperty(ref _assetBarcode, value);
                _parameter.AssetDetails.Barcode = _assetBarcode;
                _parameter.Changed |= _initialized;
            }
        }

        public string AssetName
        {
            get => _assetName;
            set
            {
                SetProperty(ref _assetName, value);
                // Prepare may load the type's name prefix here, so a nameless asset ends up with
                // that prefix stored as its Name.
                _parameter.AssetDetails.Name = _assetName;
                _parameter.Changed |= _initialized;
            }
        }

        public DateTime? ConstructionDate
        {
            get => _constructionDate;
            set
            {
                SetProperty(ref _constructionDate, value);
                // A null date is converted to Unix time the same way as any other value, before it
                // is stored.
                _parameter.AssetDetails.ConstructionDate = TimeUtility.UnixTimeFromDate(_constructionDate);
                _parameter.Changed |= _initialized;

                // AssetDetails is updated before these raises, so ShowRemainingLife and
                // RemainingLife see the new date when listeners read them.
                RaisePropertyChanged(() => ConstructionDateString);
                RaisePropertyChanged(() => ShowConstructionDatePlaceholder);
                RaisePropertyChanged(() => ShowRemainingLife);
                RaisePropertyChanged(() => RemainingLife);
            }
        }

        /// <summary>
        /// Bound to show a placeholder in place of the date text while no date is set.
        /// </summary>
        public bool ShowConstructionDatePlaceholder => ConstructionDate == null;

        /// <summary>
        /// Day without a leading zero, abbreviated month and four-digit year, with month names
        /// taken from the current culture.
        /// </summary>
        public string ConstructionDateString => ConstructionDate?.ToString("d MMM yyyy");

        /// <summary>
        /// Example: a label "Cost" with a currency symbol "$" gives "Cost ($)". A null label leaves
        /// only " ($)".
        /// </summary>
        public string ConstructionCostTitle => ConstructionCostDefinitionDisplayName + $" ({CompanySettings.CurrencySymbol})";

        /// <summary>
        /// Loaded in Prepare and otherwise set only through ConstructionCostString.
        /// </summary>
        public decimal? ConstructionCost
        {
            get => _constructionCost;
            set
            {
                SetProperty(ref _constructionCost, value);
                _parameter.AssetDetails.ConstructionCost = _constructionCost;
                _parameter.Changed |= _initialized;
            }
        }

        /// <summary>
        /// Text bound to an editor. Empty or unparsable text sets the cost to null, not zero.
        /// Parsing uses the current culture.
        /// </summary>
        public string ConstructionCostString
        {
            // Formats with the current culture, the same culture TryParse uses below, so the text
            // round-trips.
            get => ConstructionCost?.ToString();
            set
            {
                // Each keystroke goes through this check. Text that does not parse yet, such as a
                // lone "-", clears the stored cost until it parses again.
                if (decimal.TryParse(value, out var d))
                {
                    ConstructionCost = d;
                }
                else
                {
                    ConstructionCost = null;
                }
            }
        }

        /// <summary>
        /// Unlike the construction date, this setter does not touch remaining life.
        /// </summary>
        public DateTime? DisposalDate
        {
            get => _disposalDate;
            set
            {
                SetProperty(ref _disposalDate, value);
                _parameter.AssetDetails.DisposalDate = TimeUtility.UnixTimeFromDate(_disposalDate);
                _parameter.Changed |= _initialized;

                RaisePropertyChanged(() => DisposalDateString);
                RaisePropertyChanged(() => ShowDisposalDatePlaceholder);
            }
        }

        public bool ShowDisposalDatePlaceholder => DisposalDate == null;

        public string DisposalDateString => DisposalDate?.ToString("d MMM yyyy");

        /// <summary>
        /// Built the same way as ConstructionCostTitle, so a null label gives only the bracketed
        /// currency symbol.
        /// </summary>
        public string DisposalCostTitle => DisposalCostDefinitionDisplayName + $" ({CompanySettings.CurrencySymbol})";

        public decimal? DisposalCost
        {
            get => _disposalCost;
            set
            {
                SetProperty(ref _disposalCost, value);
                _parameter.AssetDetails.DisposalCost = _disposalCost;
                _parameter.Changed |= _initialized;
            }
        }

        /// <summary>
        /// Same parsing rules as ConstructionCostString: current culture, and null for empty or
        /// unparsable text.
        /// </summary>
        public string DisposalCostString
        {
            get => DisposalCost?.ToString();
            set
            {
                if (decimal.TryParse(value, out var d))
                {
                    DisposalCost = d;
                }
                else
                {
                    DisposalCost = null;
                }
            }
        }

        /// <summary>
        /// Prepare loads a null note as an empty string, so after loading AssetDetails.Notes is
        /// never null unless a later set passes null.
        /// </summary>
        public string Notes
        {
            get => _notes;
            set
            {
                SetProperty(ref _notes, value);
                _parameter.AssetDetails.Notes = _notes;
                _parameter.Changed |= _initialized;
            }
        }

        public string AlertNotes
        {
            get => _alertNotes;
            set
            {
                SetProperty(ref _alertNotes, value);
                _parameter.AssetDetails.AlertNotes = _alertNotes;
                _parameter.Changed |= _initialized;
            }
        }

        /// <summary>
        /// Set in Prepare and otherwise only by a direct binding.
        /// </summary>
        public decimal? Quantity
        {
            get => _quantity;
            set
            {
                SetProperty(ref _quantity, value);
                _parameter.AssetDetails.Quantity = _quantity;
                _parameter.Changed |= _initialized;
            }
        }

        /// <summary>
        /// Only the view reads these. Changing them does not affect AssetDetails or Changed.
        /// </summary>
        public string AssetTypeName
        {
            get => _assetTypeName;
            set => SetProperty(ref _assetTypeName, value);
        }

        public string AssetTypePrefix
        {
            get => _assetTypePrefix;
            set => SetProperty(ref _assetTypePrefix, value);
        }

        public Classification SelectedClassification
        {
            get => _selectedClassification;
            set
            {
                SetProperty(ref _selectedClassification, value);
                // A null selection stores a null ClassificationID.
                _parameter.AssetDetails.ClassificationID = _selectedClassification?._id;
                _parameter.Changed |= _initialized;
            }
        }

        public EnumerationModel SelectedStage
        {
            get => _selectedStage;
            set
            {
                SetProperty(ref _selectedStage, value);
                // Stores the stage's Value, the same key Prepare matched on when loading.
                _parameter.AssetDetails.Stage = _selectedStage?.Value;
                _parameter.Changed |= _initialized;
                // Whether disposal fields appear depends on the selected stage.
                RaisePropertyChanged(() => ShowDisposalFields);
            }
        }

        /// <summary>
        /// The visibility and label pairs below are filled only by SetFieldDisplayFromDefinitions.
        /// Most only store their value, and the rest also raise a combined flag or title.
        /// </summary>
        public bool CodeDefinitionVisible
        {
            get => _codeDefinitionVisible;
            set => SetProperty(ref _codeDefinitionVisible, value);
        }

        public bool BarcodeDefinitionVisible
        {
            get => _barcodeDefinitionVisible;
            set => SetProperty(ref _barcodeDefinitionVisible, value);
        }

        public string CodeDefinitionDisplayName
        {
            get => _codeDefinitionDisplayName;
            set => SetProperty(ref _codeDefinitionDisplayName, value);
        }

        public string BarcodeDefinitionDisplayName
        {
            get => _barcodeDefinitionDisplayName;
            set => SetProperty(ref _barcodeDefinitionDisplayName, value);
        }

        public bool NameDefinitionVisible
        {
            get => _nameDefinitionVisible;
            set => SetProperty(ref _nameDefinitionVisible, value);
        }

        public string NameDefinitionDisplayName
        {
            get => _nameDefinitionDisplayName;
            set => SetProperty(ref _nameDefinitionDisplayName, value);
        }

        public bool StageDefinitionVisible
        {
            get => _stageDefinitionVisible;
            set => SetProperty(ref _stageDefinitionVisible, value);
        }

        public string StageDefinitionDisplayName
        {
            get => _stageDefinitionDisplayName;
            set => SetProperty(ref _stageDefinitionDisplayName, value);
        }

        /// <summary>
        /// The construction section shows if either the date or the cost field is visible.
        /// </summary>
        public bool ConstructionDetailsVisible => ConstructionDateDefinitionVisible || ConstructionCostDefinitionVisible;

        /// <summary>
        /// ShowRemainingLife also reads this flag but is not raised here. Prepare raises it once
        /// after all definitions are applied.
        /// </summary>
        public bool ConstructionDateDefinitionVisible
        {
            get => _constructionDateDefinitionVisible;
            set
            {
                SetProperty(ref _constructionDateDefinitionVisible, value);
                RaisePropertyChanged(() => ConstructionDetailsVisible);
            }
        }

        public string ConstructionDateDefinitionDisplayName
        {
            get => _constructionDateDefinitionDisplayName;
            set => SetProperty(ref _constructionDateDefinitionDisplayName, value);
        }

        public bool ConstructionCostDefinitionVisible
        {
            get => _constructionCostDefinitionVisible;
            set
            {
                SetProperty(ref _constructionCostDefinitionVisible, value);
                RaisePropertyChanged(() => ConstructionDetailsVisible);
            }
        }

        /// <summary>
        /// The label is part of ConstructionCostTitle, so that title is raised whenever the label
        /// changes.
        /// </summary>
        public string ConstructionCostDefinitionDisplayName
        {
            get => _constructionCostDefinitionDisplayName;
            set
            {
                SetProperty(ref _constructionCostDefinitionDisplayName, value);
                RaisePropertyChanged(() => ConstructionCostTitle);
            }
        }

        /// <summary>
        /// ShowDisposalFields combines this flag with the disposal cost flag and the stage.
        /// </summary>
        public bool DisposalDateDefinitionVisible
        {
            get => _disposalDateDefinitionVisible;
            set
            {
                SetProperty(ref _disposalDateDefinitionVisible, value);
                RaisePropertyChanged(() => ShowDisposalFields);
            }
        }

        public string DisposalDateDefinitionDisplayName
        {
            get => _disposalDateDefinitionDisplayName;
            set => SetProperty(ref _disposalDateDefinitionDisplayName, value);
        }

        public bool DisposalCostDefinitionVisible
        {
            get => _disposalCostDefinitionVisible;
            set
            {
                SetProperty(ref _disposalCostDefinitionVisible, value);
                RaisePropertyChanged(() => ShowDisposalFields);
            }
        }

        /// <summary>
        /// Raises DisposalCostTitle, which prefixes the currency symbol with this label.
        /// </summary>
        public string DisposalCostDefinitionDisplayName
        {
            get => _disposalCostDefinitionDisplayName;
            set
            {
                SetProperty(ref _disposalCostDefinitionDisplayName, value);
                RaisePropertyChanged(() => DisposalCostTitle);
            }
        }

        /// <summary>
        /// ShowClassification also checks the spatial type, so turning this on may still leave
        /// classification hidden.
        /// </summary>
        public bool ClassificationDefinitionVisible
        {
            get => _classificationDefinitionVisible;
            set
            {
                SetProperty(ref _classificationDefinitionVisible, value);
                RaisePropertyChanged(() => ShowClassification);
            }
        }

        public string ClassificationDefinitionDisplayName
        {
            get => _classificationDefinitionDisplayName;
            set => SetProperty(ref _classificationDefinitionDisplayName, value);
        }

        /// <summary>
        /// Only ShowRemainingLife is raised: the RemainingLife text does not depend on visibility.
        /// </summary>
        public bool UsefulLifeDefinitionVisible
        {
            get => _usefulLifeDefinitionVisible;
            set
            {
                SetProperty(ref _usefulLifeDefinitionVisible, value);
                RaisePropertyChanged(() => ShowRemainingLife);
            }
        }

        public bool CriticalityDefinitionVisible
        {
            get => _criticalityDefinitionVisible;
            set => SetProperty(ref _criticalityDefinitionVisible, value);
        }

        public string CriticalityDefinitionDisplayName
        {
            get => _criticalityDefinitionDisplayName;
            set => SetProperty(ref _criticalityDefinitionDisplayName, value);
        }

        public bool ConditionDefinitionVisible
        {
            get => _conditionDefinitionVisible;
            set => SetProperty(ref _conditionDefinitionVisible, value);
        }

        public string ConditionDefinitionDisplayName
        {
            get => _conditionDefinitionDisplayName;
            set => SetProperty(ref _conditionDefinitionDisplayName, value);
        }

        public bool ConditionDateDefinitionVisible
        {
            get => _conditionDateDefinitionVisible;
            set => SetProperty(ref _conditionDateDefinitionVisible, value);
        }

        public string ConditionDateDefinitionDisplayName
        {
            get => _conditionDateDefinitionDisplayName;
            set => SetProperty(ref _conditionDateDefinitionDisplayName, value);
        }

        /// <summary>
        /// Quantity and unit share one row, so either flag can make it visible.
        /// </summary>
        public bool QuantityDefinitionVisible
        {
            get => _quantityDefinitionVisible;
            set
            {
                SetProperty(ref _quantityDefinitionVisible, value);
                RaisePropertyChanged(() => QuantityUnitVisible);
            }
        }

        public string QuantityDefinitionDisplayName
        {
            get => _quantityDefinitionDisplayName;
            set => SetProperty(ref _quantityDefinitionDisplayName, value);
        }

        public bool UnitDefinitionVisible
        {
            get => _unitDefinitionVisible;
            set
            {
                SetProperty(ref _unitDefinitionVisible, value);
                RaisePropertyChanged(() => QuantityUnitVisible);
            }
        }

        public string UnitDefinitionDisplayName
        {
            get => _unitDefinitionDisplayName;
            set => SetProperty(ref _unitDefinitionDisplayName, value);
        }

        /// <summary>
        /// The quantity/unit row shows if either of its fields is visible.
        /// </summary>
        public bool QuantityUnitVisible => QuantityDefinitionVisible || UnitDefinitionVisible;

        /// <summary>
        /// The label sits beside SelectedRisk, which is derived and is not stored by this view
        /// model.
        /// </summary>
        public bool RiskDefinitionVisible
        {
            get => _riskDefinitionVisible;
            set => SetProperty(ref _riskDefinitionVisible, value);
        }

        public string RiskDefinitionDisplayName
        {
            get => _riskDefinitionDisplayName;
            set => SetProperty(ref _riskDefinitionDisplayName, value);
        }

        public bool NotesDefinitionVisible
        {
            get => _notesDefinitionVisible;
            set => SetProperty(ref _notesDefinitionVisible, value);
        }

        public string NotesDefinitionDisplayName
        {
            get => _notesDefinitionDisplayName;
            set => SetProperty(ref _notesDefinitionDisplayName, value);
        }

        public bool AlertNotesDefinitionVisible
        {
            get => _alertNotesDefinitionVisible;
            set => SetProperty(ref _alertNotesDefinitionVisible, value);
        }

        public string AlertNotesDefinitionDisplayName
        {
            get => _alertNotesDefinitionDisplayName;
            set => SetProperty(ref _alertNotesDefinitionDisplayName, value);
        }

        /// <summary>
        /// Classification stays hidden for linear assets, whatever its definition says.
        /// </summary>
        public bool ShowClassification => _parameter.AssetDetails.SpatialType != DatabaseValue.AssetTypeSpatialType.Linear && ClassificationDefinitionVisible;

        /// <summary>
        /// Remaining life needs both the useful life and a construction date, and both the
        /// construction date field and the useful life field must be visible.
        /// </summary>
        public bool ShowRemainingLife => _parameter.AssetDetails.UsefulLife != null &&
                                         _parameter.AssetDetails.ConstructionDate != null &&
                                         ConstructionDateDefinitionVisible &&
                                         UsefulLifeDefinitionVisible;

        /// <summary>
        /// Remaining life is useful life in years minus the whole years elapsed since construction,
        /// up to today's local date. Example: useful life 10, built 4 years ago, gives "6". A year
        /// is taken as 365 days, which is 31,536,000,000 ms.
        /// </summary>
        public string RemainingLife
        {
            // The getter reads AssetDetails directly, not the ConstructionDate property, so it has
            // to be raised by hand whenever AssetDetails changes.
            get
            {
                // Returns an empty string when either value is missing, matching
                // ShowRemainingLife, which hides the field in those cases.
                if (_parameter.AssetDetails.UsefulLife == null || _parameter.AssetDetails.ConstructionDate == null) return Empty;

                // The subtraction below takes UnixTimeFromDate and the stored ConstructionDate to
                // be in the same millisecond unit as this constant.
                const long msInYear = 31536000000L;

                // DateTime.Now.Date is local midnight today, and dates picked through the prompts
                // are stored at midnight, so elapsed time counts whole days. An asset past its
                // useful life gives a negative value: useful life 3, built 5 years ago, gives
                // "-2".
                var ms = ((_parameter.AssetDetails.UsefulLife ?? 0) * msInYear) -
                         (TimeUtility.UnixTimeFromDate(DateTime.Now.Date) -
                          (long) _parameter.AssetDetails.ConstructionDate);

                // The custom format prints at most two decimals and no trailing zeros. A result of
                // exactly zero prints as an empty string.
                return $"{ms / msInYear:##########.##}";
            }
        }

        public AssetCriticality SelectedCriticality
        {
            get => _selectedCriticality;
            set
            {
                // SetProperty runs first so that listeners reading SelectedRisk see the new
                // criticality.
                SetProperty(ref _selectedCriticality, value);
                // SelectedRisk depends on both criticality and condition, so it is raised from
                // both setters.
                RaisePropertyChanged(() => SelectedRisk);

                // A null selection stores a null criticality id, and SelectedRisk then matches on
                // id 0.
                _parameter.AssetDetails.AssetCriticalityID = _selectedCriticality?._id;
                _parameter.Changed |= _initialized;
            }
        }

        /// <summary>
        /// Validation is hidden on every set, including the loads in Prepare, so this field can
        /// never hold a message across an edit.
        /// </summary>
        public DateTime? ConditionDate
        {
            get => _conditionDate;
            set
            {
                SetProperty(ref _conditionDate, value);
                // A null date is passed to UnixTimeFromDate just like a real one.
                _parameter.AssetDetails.ConditionDate = TimeUtility.UnixTimeFromDate(_conditionDate);
                _parameter.Changed |= _initialized;

                RaisePropertyChanged(() => ConditionDateString);
                RaisePropertyChanged(() => ShowConditionDatePlaceholder);
                // Setting or clearing the condition date always hides any validation message.
                HideValidation();
            }
        }

        public bool ShowConditionDatePlaceholder => ConditionDate == null;

        /// <summary>
        /// Uses the shared LongDateOnlyFormat constant rather than the "d MMM yyyy" pattern used by
        /// the construction and disposal dates.
        /// </summary>
        public string ConditionDateString => ConditionDate?.ToString(Constants.LongDateOnlyFormat);

        /// <summary>
        /// Setting a condition can cascade into the ConditionDate setter, which in turn hides
        /// validation and raises Validated.
        /// </summary>
        public AssetCondition SelectedCondition
        {
            get => _selectedCondition;
            set
            {
                SetProperty(ref _selectedCondition, value);
                // Raised before the condition id is written back. SelectedRisk uses the selection
                // objects, not AssetDetails, so the order does not change its result.
                RaisePropertyChanged(() => SelectedRisk);

                _parameter.AssetDetails.AssetConditionID = _selectedCondition?._id;
                _parameter.Changed |= _initialized;

                // Picking a condition when no condition date is set fills in today's date.
                // Clearing the condition keeps the existing date.
                if (ConditionDate == null && value != null)
                {
                    // During Prepare this date is replaced straight after by the stored date or
                    // null. After loading it sets Changed.
                    ConditionDate = DateTime.Now.Date;
                }
            }
        }

        /// <summary>
        /// No other property depends on the unit, so nothing else is raised.
        /// </summary>
        public Unit SelectedUnit
        {
            get => _selectedUnit;
            set
            {
                SetProperty(ref _selectedUnit, value);
                // A null unit stores a null UnitID.
                _parameter.AssetDetails.UnitID = _selectedUnit?._id;
                _parameter.Changed |= _initialized;
            }
        }

        /// <summary>
        /// This matches the risk on the pair of condition and criticality ids. A missing selection
        /// counts as id 0. It returns null when no risk has that pair.
        /// </summary>
        public AssetRisk SelectedRisk =>
            Risks.ToList().Find(r => r.AssetConditionID == (SelectedCondition?._id ?? 0) && r.AssetCriticalityID == (SelectedCriticality?._id ?? 0));

        /// <summary>
        /// Prepare replaces these picker lists as whole arrays. Their setters do not write back
        /// into _parameter.
        /// </summary>
        public Classification[] Classifications
        {
            get => _classifications;
            set => SetProperty(ref _classifications, value);
        }

        public EnumerationModel[] Stages
        {
            get => _stages;
            set => SetProperty(ref _stages, value);
        }

        public AssetCriticality[] Criticalities
        {
            get => _criticalities;
            set => SetProperty(ref _criticalities, value);
        }

        public AssetCondition[] Conditions
        {
            get => _conditions;
            set => SetProperty(ref _conditions, value);
        }

        public Unit[] Units
        {
            get => _units;
            set => SetProperty(ref _units, value);
        }

        /// <summary>
        /// SelectedRisk searches this array on each read, copying it to a list first.
        /// </summary>
        public AssetRisk[] Risks
        {
            get => _risks;
            set => SetProperty(ref _risks, value);
        }

        /// <summary>
        /// System.Drawing.Color values, parsed from hex in Prepare or taken from the Colour
        /// defaults.
        /// </summary>
        public Color AssetTypeBackgroundColour
        {
            get => _assetTypeBackgroundColour;
            set => SetProperty(ref _assetTypeBackgroundColour, value);
        }

        public Color AssetTypeForegroundColour
        {
            get => _assetTypeForegroundColour;
            set => SetProperty(ref _assetTypeForegroundColour, value);
        }

        /// <summary>
        /// Null until the first ShowValidation call. HideValidation leaves it in place afterwards.
        /// </summary>
        public Field? InvalidField
        {
            get => _invalidField;
            set => SetProperty(ref _invalidField, value);
        }

        public string InvalidMessage
        {
            get => _invalidMessage;
            set => SetProperty(ref _invalidMessage, value);
        }

        /// <summary>
        /// True only between ShowValidation and the next HideValidation or Prepare.
        /// </summary>
        public bool InvalidDisplayed
        {
            get => _invalidDisplayed;
            set => SetProperty(ref _invalidDisplayed, value);
        }

        /// <summary>
        /// Disposal fields show only when the stage value is 3 and at least one of the disposal
        /// date or cost fields is visible.
        /// </summary>
        public bool ShowDisposalFields => SelectedStage?.Value == 3 && (DisposalDateDefinitionVisible || DisposalCostDefinitionVisible);

        /// <summary>
        /// The shared arguments object that every editable setter writes into. It is null until
        /// Prepare runs.
        /// </summary>
        private EditAssetViewArguments _parameter;
        private NormeTix.Services.ICrashReportingService _crashReportingService;
        private NormeTix.Services.IBarcodeScannerService _barcodeScannerService;
        /// <summary>
        /// False while Prepare loads values, so setters do not flag the asset as changed.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Fixed in Prepare from AssetTypeIDsToEditStage, and combined with CanEdit in
        /// CanEditStage.
        /// </summary>
        private bool _editStagePermission;
        /// <summary>
        /// Backing value for CanEdit, set once in Prepare.
        /// </summary>
        private bool _canEdit;
        private string _assetCode;
        private string _assetBarcode;
        private string _assetName;
        private DateTime? _constructionDate;
        private decimal? _constructionCost;
        private DateTime? _disposalDate;
        private decimal? _disposalCost;
        private string _notes;
        private string _alertNotes;
        private decimal? _quantity;
        private string _assetTypeName;
        private string _assetTypePrefix;
        private Classification _selectedClassification;
        private EnumerationModel _selectedStage;
        private bool _codeDefinitionVisible;
        private bool _barcodeDefinitionVisible;
        private string _codeDefinitionDisplayName;
        private string _barcodeDefinitionDisplayName;
        private bool _nameDefinitionVisible;
        private string _nameDefinitionDisplayName;
        private bool _stageDefinitionVisible;
        private string _stageDefinitionDisplayName;
        private bool _constructionDateDefinitionVisible;
        private string _constructionDateDefinitionDisplayName;
        private bool _constructionCostDefinitionVisible;
        private string _constructionCostDefinitionDisplayName;
        private bool _disposalDateDefinitionVisible;
        private string _disposalDateDefinitionDisplayName;
        private bool _disposalCostDefinitionVisible;
        private string _disposalCostDefinitionDisplayName;
        private bool _classificationDefinitionVisible;
        private string _classificationDefinitionDisplayName;
        private bool _usefulLifeDefinitionVisible;
        private bool _criticalityDefinitionVisible;
        private string _criticalityDefinitionDisplayName;
        private bool _conditionDefinitionVisible;
        private string _conditionDefinitionDisplayName;
        private bool _conditionDateDefinitionVisible;
        private string _conditionDateDefinitionDisplayName;
        private bool _quantityDefinitionVisible;
        private string _quantityDefinitionDisplayName;
        private bool _unitDefinitionVisible;
        private string _unitDefinitionDisplayName;
        private bool _riskDefinitionVisible;
        private string _riskDefinitionDisplayName;
        private bool _notesDefinitionVisible;
        private string _notesDefinitionDisplayName;
        private bool _alertNotesDefinitionVisible;
        private string _alertNotesDefinitionDisplayName;
        private AssetCriticality _selectedCriticality;
        /// <summary>
        /// Holds the picked or loaded date, while AssetDetails.ConditionDate holds the same date
        /// converted to Unix time.
        /// </summary>
        private DateTime? _conditionDate;
        private AssetCondition _selectedCondition;
        private Unit _selectedUnit;
        private Classification[] _classifications;
        private EnumerationModel[] _stages;
        private AssetCriticality[] _criticalities;
        private AssetCondition[] _conditions;
        private Unit[] _units;
        private AssetRisk[] _risks;
        private Color _assetTypeBackgroundColour;
        private Color _assetTypeForegroundColour;
        private Field? _invalidField;
        private string _invalidMessage;
        private bool _invalidDisplayed;
    }
}
