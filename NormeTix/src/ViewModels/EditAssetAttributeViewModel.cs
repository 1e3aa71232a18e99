/*
 * Turns an asset's attributes into grouped editor view models and tracks the one attribute
 * currently flagged as invalid. Prepare keeps top-level group headers that have at least one
 * child, in SortOrder. When top-level non-header attributes exist, it also puts an unnamed group
 * first for them. It then fills each group with its child attributes in SortOrder. A value change
 * marks the shared arguments as changed and clears validation if the edited attribute is the
 * flagged one. ShowValidation and HideValidation set the display state and raise Validated for
 * listeners.
 */
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NormeTix.ViewModels
{
    public class EditAssetAttributeViewModel : MvxViewModel<EditAssetViewArguments>, IAssetAttributesHandler, IAssetTabViewModel
    {
        /// <summary>
        /// Kept so the ValueChanged handlers can set Changed on the shared arguments and read the
        /// asset and type ids.
        /// </summary>
        private EditAssetViewArguments _parameter;
        private ICrashReportingService _crashReportingService;
        private MvxObservableCollection<AssetAttributeGroupViewModel> _assetAttributeGroups = new MvxObservableCollection<AssetAttributeGroupViewModel>();
        /// <summary>
        /// Positions of the flagged attribute: a group index in AssetAttributeGroups and an
        /// attribute index within that group; both stay null until ShowValidation sets them.
        /// </summary>
        private int? _invalidAssetAttributeGroupIndex;
        private int? _invalidAssetAttributeIndex;
        private string _invalidMessage;
        private bool _invalidDisplayed;

        public EditAssetAttributeViewModel(ICrashReportingService crashReportingService)
        {
            _crashReportingService = crashReportingService;
            _crashReportingService.RecordAction($"{nameof(EditAssetAttributeViewModel)}");
        }

        public override void Prepare(EditAssetViewArguments parameter)
        {
            _parameter = parameter;
            // Reset so that preparing again does not carry over an earlier error display.
            InvalidDisplayed = false;
            if (parameter?.AssetDetails?.AssetAttributes != null)
            {
                List<AssetAttributeGroupViewModel> allGroups = new List<AssetAttributeGroupViewModel>();
                // A header nested under another definition, or one with no children, gets no group
                // of its own.
                List<AssetAttribute> groupHeaderAttributes = parameter.AssetDetails.AssetAttributes
                    .Where(aa => aa.FieldType == DatabaseValue.DefinitionFieldType.GroupHeader && 
                                 !aa.ParentAssetDefinitionID.HasValue &&
                                 parameter.AssetDetails.AssetAttributes.Any(caa => caa.ParentAssetDefinitionID == aa.AssetDefinitionID))
                    .OrderBy(aa => aa.SortOrder)
                    .ToList();
                if (parameter.AssetDetails.AssetAttributes
                    .Where(aa => aa.FieldType != DatabaseValue.DefinitionFieldType.GroupHeader &&
                                 !aa.ParentAssetDefinitionID.HasValue)
                    .OrderBy(aa => aa.SortOrder)
                    .ToList()
                    .Any())
                {
                    // The unnamed header keeps its default id; the filter below reads id 0 as "no
                    // parent", so this group collects every top-level non-header attribute.
                    groupHeaderAttributes.Insert(0, new AssetAttribute { FieldType = DatabaseValue.DefinitionFieldType.GroupHeader });
                }
                foreach (AssetAttribute groupHeaderAttribute in groupHeaderAttributes)
                {
                    IList<AssetAttributeViewModel> assetAttributeViewModels = new List<AssetAttributeViewModel>();
                    // Nested header attributes are left out, so only value fields become editors.
                    List<AssetAttribute> attributesInGroup = parameter.AssetDetails.AssetAttributes
                        .Where(aa => aa.ParentAssetDefinitionID == (groupHeaderAttribute.AssetDefinitionID != 0 ? groupHeaderAttribute.AssetDefinitionID : (int?)null) && aa.FieldType != DatabaseValue.DefinitionFieldType.GroupHeader)
                        .OrderBy(aa => aa.SortOrder).ToList();
                    foreach (AssetAttribute attribute in attributesInGroup)
                    {
                        List<Models.ReferenceItem> attributeReferenceItems = null;
                        if (attribute.ReferenceItemIDs != null)
                        {
                            // Stays null when AllReferenceItems is null; otherwise it keeps only
                            // the items whose ids the attribute lists.
                            attributeReferenceItems = parameter.AllReferenceItems?.Where(ri => attribute.ReferenceItemIDs.Contains(ri._id))?.ToList();
                        }
                        // New assets (no AssetID) are always editable; an existing one is editable
                        // only if its type is in AssetTypeIDsToEdit, and a null list means
                        // read-only.
                        bool allowEdit = _parameter.AssetID == null || (_parameter.AssetTypeIDsToEdit?.Contains(_parameter.AssetTypeID) ?? false);
                        AssetAttributeViewModel attributeViewModel = new AssetAttributeViewModel(attribute, parameter.AllReferenceItems, attributeReferenceItems, allowEdit);
                        attributeViewModel.ValueChanged += (sender, e) =>
                        {
                            _parameter.Changed = true;
                            // Groups and editors are built in the same order as these lists, so
                            // these indexes match the positions ShowValidation was given.
                            int attributeIndex = attributesInGroup.IndexOf(attribute);
                            int groupIndex = groupHeaderAttributes.IndexOf(groupHeaderAttribute);
                            if (InvalidAssetAttributeIndex == attributeIndex && InvalidAssetAttributeGroupIndex == groupIndex)
                            {
                                HideValidation();
                            }
                        };
                        assetAttributeViewModels.Add(attributeViewModel);
                    }
                    AssetAttributeGroupViewModel groupViewModel = new AssetAttributeGroupViewModel(assetAttributeViewModels, groupHeaderAttribute.DisplayName);
                    allGroups.Add(groupViewModel);
                }
                // Runs only when attributes are present; with null input the previous groups stay
                // in place.
                AssetAttributeGroups.Clear();
                AssetAttributeGroups.AddRange(allGroups);
            }
        }

        public MvxObservableCollection<AssetAttributeGroupViewModel> AssetAttributeGroups
        {
            get => _assetAttributeGroups;
            set => SetProperty(ref _assetAttributeGroups, value);
        }

        /// <summary>
        /// The delay is only passed on to Validated listeners; nothing here waits on it.
        /// </summary>
        public void ShowValidation(int invalidGroupIndex, int invalidIndex, string invalidMessage, int delay)
        {
            InvalidAssetAttributeGroupIndex = invalidGroupIndex;
            InvalidAssetAttributeIndex = invalidIndex;
            InvalidMessage = invalidMessage;
            InvalidDisplayed = true;
            Validated?.Invoke(this, new ValidationEventArgs { Delay = delay, Valid = false });
        }

        /// <summary>
        /// Only the displayed flag is cleared; the stored indexes and message remain until the next
        /// ShowValidation.
        /// </summary>
        public void HideValidation()
        {
            InvalidDisplayed = false; 
            Validated?.Invoke(this, new ValidationEventArgs { Valid = true });
        }

        public event EventHandler<ValidationEventArgs> Validated;

        public int? InvalidAssetAttributeGroupIndex
        {
            get => _invalidAssetAttributeGroupIndex;
            set => SetProperty(ref _invalidAssetAttributeGroupIndex, value);
        }

        public int? InvalidAssetAttributeIndex
        {
            get => _invalidAssetAttributeIndex;
            set => SetProperty(ref _invalidAssetAttributeIndex, value);
        }

        public string InvalidMessage
        {
            get => _invalidMessage;
            set => SetProperty(ref _invalidMessage, value);
        }

        public bool InvalidDisplayed
        {
            get => _invalidDisplayed;
            set => SetProperty(ref _invalidDisplayed, value);
        }
    }
}
