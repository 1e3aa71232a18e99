/*
 * Carries the header editor's arguments: an optional asset type, the surveillance inspection
 * types, and two surveillance flags that both default to false.
 */
using NormeTix.Models.Composite;
using System.Collections.Generic;

namespace NormeTix.ViewModels
{
    public class EditInspectionHeaderViewModelArguments : EditSingleInspectionViewModelArguments
    {
        public int? AssetTypeId { get; set; }
        public List<InspectionTypeAndContract> SurveillanceInspectionTypes { get; set; }

        public bool CanAddSurveillance { get; set; } = false;
        public bool CanViewSurveillance { get; set; } = false;
    }
}
