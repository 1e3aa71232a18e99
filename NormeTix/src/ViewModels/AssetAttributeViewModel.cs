/*
 * Wraps one asset attribute for editing and shows the editor that matches its field type: text,
 * number, yes/no, date, or a single or multi reference-item pick. Each typed property keeps a
 * local copy, writes it straight into the wrapped AssetAttribute and raises ValueChanged, so the
 * model always holds the latest value. Reference items are narrowed to those sharing the
 * attribute's ReferenceID. The single pick is held as CustomReferenceItem and the multi pick as a
 * list of checkable entries. Several values are computed, so the setters raise their change
 * notices by hand.
 */
using Acr.UserDialogs;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Models.Composite;
using static NormeTix.DatabaseValue;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using Xamarin.Essentials;

namespace NormeTix.ViewModels
{
    public class AssetAttributeViewModel : MvxViewModel
    {
        #region ViewModel properties

        /// <summary>
        /// Reference items for this attribute's ReferenceID, sorted by SortOrder and then by Value.
        /// </summary>
        private MvxObservableCollection<ReferenceItem> _referenceItemModels;
        private AssetAttribute _assetAttribute;

        private string _customText;

        private bool _customBit;
        private string _customNumber;
        private decimal? _customNumberDec;
        private DateTime? _customDate;

        /// <summary>
        /// Checkable copies of ReferenceItemModels used for multi-select; Checked marks the current
        /// selection.
        /// </summary>
        private MvxObservableCollection<ICheckableViewModel> _referenceItems = new MvxObservableCollection<ICheckableViewModel>();
        private ReferenceItem _customReferenceItem;

        #endregion

        #region Event handling

        /// <summary>
        /// Raised by the text, bit, number-text, date and reference setters and by the picker
        /// commands, each time after the model has been updated.
        /// </summary>
        public event EventHandler<EventArgs> ValueChanged;

        #endregion

        /// <summary>
        /// Read by ShowClearButton; setting it raises no change notice of its own.
        /// </summary>
        public bool CanEdit { get; set; }

        public AssetAttributeViewModel(AssetAttribute assetAttribute, List<ReferenceItem> referenceItems, 
            List<ReferenceItem> selectedReferenceItems, bool canEdit)
        {
            // Must be assigned first, because each Custom setter below writes into
            // _assetAttribute. No handler can be attached yet, so the ValueChanged events raised
            // during construction reach no one.
            AssetAttribute = assetAttribute;

            CustomText = assetAttribute?.TextValue;
            CustomBit = assetAttribute?.BitValue ?? false;
            CustomNumberDec = assetAttribute?.NumberValue;
            // DateValue is stored as Unix time and is converted with TimeUtility in both
            // directions.
            CustomDate = TimeUtility.DateFromUnixTime(assetAttribute?.DateValue);
            
            // Matched by id among all the items passed in, not only those with this attribute's
            // ReferenceID. When nothing matches, it stays null.
            CustomReferenceItem = referenceItems.FirstOrDefault(ri => ri._id == assetAttribute?.ReferenceItemID);
            ReferenceItemModels = new MvxObservableCollection<ReferenceItem>(
                referenceItems.Where(ri => ri.ReferenceID == assetAttribute.ReferenceID)
                    .OrderBy(ri => ri.SortOrder).ThenBy(ri => ri.Value));

            ReferenceItems = new MvxObservableCollection<ICheckableViewModel>();
            // Attached before AddRange so that adding the entries refreshes ReferenceItemArray.
            ReferenceItems.CollectionChanged += (sender, e) =>
            {
                RaisePropertyChanged(() => ReferenceItemArray);
            };

            // An entry is checked when the selected list holds an item with the same ReferenceID
            // and id. A null selected list leaves every entry unchecked, because comparing with
            // true treats null as false.
            ReferenceItems.AddRange(ReferenceItemModels.Select(ri => new CheckableViewModel
            {
                Name = ri.Value,
                ID = ri._id,
                Checked = selectedReferenceItems?.Any(sri => sri.ReferenceID == assetAttribute.ReferenceID &&
                    sri._id == ri._id) == true
            }));
            // Set after CustomDate, so ShowClearButton is raised again below to reflect the
            // editing flag.
            CanEdit = canEdit;
            RaisePropertyChanged(() => CustomReferenceItemNames);
            RaisePropertyChanged(() => ShowClearButton);
        }

        // Reference Item Select
        public ICommand ReferenceItemSelectedCommand => new MvxAsyncCommand<ReferenceItem>(ReferenceItemSelected);

        /// <summary>
        /// Assigning CustomReferenceItem updates ReferenceItemID and raises ValueChanged, and this
        /// method then raises it a second time.
        /// </summary>
        public async Task ReferenceItemSelected(ReferenceItem referenceItem)
        {
            CustomReferenceItem = referenceItem;
            ValueChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Unchecks every entry and then checks the given ones. These must be the same instances as
        /// in ReferenceItems for the checks to show. Only the joined names are refreshed;
        /// ReferenceItemsChecked and ValueChanged are not raised.
        /// </summary>
        public async Task ReferenceItemsSet(ICheckableViewModel[] items)
        {
            ReferenceItems.ToList().ForEach(ri => ri.Checked = false);
            items.ToList().ForEach(item => item.Checked = true);

            await RaisePropertyChanged(() => CustomReferenceItemNames);
        }


        /// <summary>
        /// ReferenceItemsChecked is computed, so views call this after Checked changes to refresh
        /// it.
        /// </summary>
        public void RaiseCheckedChanged()
        {
            this.RaisePropertyChanged(() => ReferenceItemsChecked);
        }

        // Custom Bit Selected
        public ICommand CustomBitCheckedCommand => new MvxCommand(CustomBitChecked);

        /// <summary>
        /// Toggles through the CustomBit setter, which writes BitValue and raises ValueChanged
        /// before this method raises it again.
        /// </summary>
        public void CustomBitChecked()
        {
            CustomBit = !CustomBit;
            ValueChanged?.Invoke(this, new EventArgs());
        }

        // Custom Date Selected
        public ICommand CustomDatePickerOpenCommand => new MvxAsyncCommand(CustomDatePickerOpen);

        /// <summary>
        /// Asks for a date seeded with the current one, and also asks for a time when Format
        /// contains an hour pattern (hh or HH). Cancelling the date prompt changes nothing.
        /// Cancelling the time prompt keeps the old value but still raises ValueChanged. For
        /// example, with Format "dd/MM/yyyy HH:mm", picking a day and then 14:30 stores that day at
        /// 14:30.
        /// </summary>
        private async Task CustomDatePickerOpen()
        {
            var userDialogService = MvvmCross.Mvx.IoCProvider.Resolve<IUserDialogs>();
            var datePromptResult = await userDialogService.DatePromptAsync(DisplayName, CustomDate?.Date);
            if (datePromptResult.Ok)
            {
                var customDate = datePromptResult.Value.Date;
                if (!string.IsNullOrEmpty(Format) && (Format.Contains("hh") || Format.Contains("HH")))
                {
                    var timePromptResult = await userDialogService.TimePromptAsync(DisplayName, CustomDate?.TimeOfDay);
                    if (timePromptResult.Ok)
                    {
                        CustomDate = customDate.Add(timePromptResult.Value);
                    }
                }
                else
                {
                    CustomDate = customDate;
                }

                ValueChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Goes through the CustomDate setter, so the model, the label and the clear button all
        /// update.
        /// </summary>
        public ICommand ClearDateValueCommand => new MvxCommand(() =>
        {
            CustomDate = null;
        });

        // Properties
        #region Properties

        public DefinitionFieldType FieldType => _assetAttribute.FieldType;

        /// <summary>
        /// Shown only when a date is set on a date field and editing is allowed.
        /// </summary>
        public bool ShowClearButton => CustomDate != null && this.FieldType == DefinitionFieldType.Datetime && CanEdit;
        public bool ShowCustomText => this.FieldType == DefinitionFieldType.String;
        public bool ShowCustomNumber => this.FieldType == DefinitionFieldType.Number;
        public bool ShowCustomBit => this.FieldType == DefinitionFieldType.Bit;
        public bool ShowCustomDate => this.FieldType == DefinitionFieldType.Datetime;
        public bool ShowCustomDropDown => this.FieldType == DefinitionFieldType.SingleSelectDropDown ||
            this.FieldType == DefinitionFieldType.MultiSelectDropDown;
        public bool ShowCustomSingleDropDown => this.FieldType == DefinitionFieldType.SingleSelectDropDown;
        public bool ShowCustomMultiDropDown => this.FieldType == DefinitionFieldType.MultiSelectDropDown;

        public bool Required => _assetAttribute.Required;

        public bool ShowLinkButton 
        {
            get
            {
                // The text is lowercased so that an upper-case scheme such as HTTPS still matches
                // the pattern for http, https, ftp and file links.
                if (CustomText == null) return false;
                var regex = new System.Text.RegularExpressions.Regex("(https?|ftp|file)://[-a-zA-Z0-9+&@#/%?=~_|!:,.;]*[-a-zA-Z0-9+&@#/%=~_|]");
                return regex.Matches(CustomText.ToLower()).Count > 0;
            }
        }

        public ICommand GoToLinkCommand => new MvxAsyncCommand(GoToLink);

        /// <summary>
        /// Finds the same links case-insensitively. No link does nothing, one link opens in the
        /// external browser, and several links are offered in an action sheet.
        /// </summary>
        public async Task GoToLink()
        {
            if (CustomText == null) return;

            var regex = new System.Text.RegularExpressions.Regex("(https?|ftp|file)://[-a-zA-Z0-9+&@#/%?=~_|!:,.;]*[-a-zA-Z0-9+&@#/%=~_|]", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var matches = regex.Matches(CustomText);

            if (matches.Count > 1)
            {
                var userDialogService = MvvmCross.Mvx.IoCProvider.Resolve<IUserDialogs>();
                var selectedItemResult = await userDialogService.ActionSheetAsync("Open link in browser", "Cancel", null, null,
                    matches.Cast<System.Text.RegularExpressions.Match>().Select(m => m.Value).ToArray());
                // The sheet returns the cancel text when dismissed; any other result is the chosen
                // link.
                if (selectedItemResult != "Cancel")
                {
                    await BrowserUtility.OpenAsync(selectedItemResult, BrowserLaunchMode.External);
                }
            }
            else if (matches.Count == 1)
            {
                await BrowserUtility.OpenAsync(matches[0].Value, BrowserLaunchMode.External);
            }
        }

        public string DisplayName => _assetAttribute.DisplayName;

        public string LabelText
        {
            get
            {
                // A required attribute gets an asterisk; for example, "Serial" becomes "Serial*".
                var requiredStr = this.Required ? "*" : String.Empty;
                return _assetAttribute.DisplayName + requiredStr;
            }
        }
        public string Format => _assetAttribute.Format;

        public MvxObservableCollection<ICheckableViewModel> ReferenceItems
        {
            get => _referenceItems;
            set
            {
                SetProperty(ref _referenceItems, value);
                RaisePropertyChanged(() => ReferenceItemArray);
            }
        }

        /// <summary>
        /// An array snapshot of ReferenceItems. Its notice is raised when the collection changes
        /// and when the property is replaced.
        /// </summary>
        public ICheckableViewModel[] ReferenceItemArray => ReferenceItems.ToArray();

        public MvxObservableCollection<ReferenceItem> ReferenceItemModels
        {
            get => _referenceItemModels;
            set
            {
                SetProperty(ref _referenceItemModels, value);
                RaisePropertyChanged(() => ReferenceItemModelArray);
            }
        }
        public ReferenceItem[] ReferenceItemModelArray => ReferenceItemModels.ToArray();
        public AssetAttribute AssetAttribute
        {
            get => _assetAttribute;
            set => SetProperty(ref _assetAttribute, value);
        }

        public string CustomText
        {
            get => _customText;
            set
            {
                SetProperty(ref _customText, value);
                _assetAttribute.TextValue = _customText;
                // ShowLinkButton depends on the text, so it is refreshed on every change.
                RaisePropertyChanged(() => ShowLinkButton);
                ValueChanged?.Invoke(this, new EventArgs());
            }
        }

        public bool CustomBit
        {
            get => _customBit;
            set
            {
                SetProperty(ref _customBit, value);
                _assetAttribute.BitValue = _customBit;
                ValueChanged?.Invoke(this, new EventArgs());
            }
        }
        /// <summary>
        /// Text form of the number. It is parsed with decimal.TryParse in the current culture, so
        /// "12.5" stores 12.5. Unparsable text such as "abc" stores null while the text stays as
        /// typed.
        /// </summary>
        public string CustomNumber
        {
            get => _customNumber;
            set
            {
                SetProperty(ref _customNumber, value);
                if (!decimal.TryParse(value, out var resultValue))
                {
                    // The backing field is set rather than the property, so the two number setters
                    // do not call each other; the numeric notice is raised below.
                    _customNumberDec = null;
                }
                else
                {
                    _customNumberDec = resultValue;
                }

                _assetAttribute.NumberValue = _customNumberDec;
                RaisePropertyChanged(() => CustomNumberDec);
                ValueChanged?.Invoke(this, new EventArgs());
            }
        }
        /// <summary>
        /// Numeric form of the number. It rebuilds the text in the current culture and raises
        /// CustomNumber, but unlike the text setter it does not raise ValueChanged. Null gives an
        /// empty string, and decimals keep their scale, so 3.50 gives "3.50".
        /// </summary>
        public decimal? CustomNumberDec
        {
            get => _customNumberDec;
            set
            {
                SetProperty(ref _customNumberDec, value);
                if (value == null)
                {
                    _customNumber = "";
                }
                else
                {
                    _customNumber = value.Value.ToString();
                }

                _assetAttribute.NumberValue = _customNumberDec;
                RaisePropertyChanged(() => CustomNumber);
            }
        }
        public DateTime? CustomDate
        {
            get => _customDate;
            set
            {
                SetProperty(ref _customDate, value);
                // Stored on the model as Unix time; the label and the clear button are then
                // refreshed.
                _assetAttribute.DateValue = TimeUtility.UnixTimeFromDate(_customDate);
                ValueChanged?.Invoke(this, new EventArgs());
                RaisePropertyChanged(() => CustomDateString);
                RaisePropertyChanged(() => ShowClearButton);
            }
        }

        /// <summary>
        /// Uses Format when one is given, otherwise Constants.LongDateOnlyFormat. With no date the
        /// result is null.
        /// </summary>
        public string CustomDateString => CustomDate?.ToString(String.IsNullOrWhiteSpace(Format) ? 
            Constants.LongDateOnlyFormat : Format);

        public ReferenceItem CustomReferenceItem
        {
            get => _customReferenceItem;
            set
            {
                SetProperty(ref _customReferenceItem, value);

                // Clearing the pick sets ReferenceItemID to null.
                _assetAttribute.ReferenceItemID = _customReferenceItem?._id;
                ValueChanged?.Invoke(this, new EventArgs());

                RaisePropertyChanged(() => CustomReferenceItemName);
            }
        }

        /// <summary>
        /// SelectedReferenceItems and ReferenceItemsChecked hold the same checked entries, one as a
        /// list and the other as an array.
        /// </summary>
        public List<ICheckableViewModel> SelectedReferenceItems => 
            ReferenceItems.Where(ri => ri.Checked).ToList();

        public string CustomReferenceItemName => CustomReferenceItem?.Value;

        public ICheckableViewModel[] ReferenceItemsChecked
        {
            get
            {
                var list = new List<ICheckableViewModel>();
                foreach (var item in this.ReferenceItems)
                {
                    if (item.Checked) list.Add(item);
                }

                return list.ToArray();
            }
        }
        /// <summary>
        /// The checked names joined in list order, for example "Red, Blue". The result is empty
        /// when nothing is checked.
        /// </summary>
        public string CustomReferenceItemNames
        {
            get
            {
                return String.Join(", ", 
                    ReferenceItems.Where(ri => ri.Checked).Select(ri => ri.Name).ToList());
            }
        }

        #endregion
    }
}
