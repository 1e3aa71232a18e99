/*
 * Holds the same inspection search criteria as InspectionSearchViewModelArgument, without
 * OnlyAllowedContractID, as plain settable properties with no logic. The nullable flags and ids
 * can be left unset. ArchivedAssetData is a plain bool that is false by default.
 */
using System;
using NormeTix.Data;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Models;
using NormeTix.Models.Composite;
using Statements;
using MvvmCross.Base;
namespace NormeTix.ViewModels
{
    public class InspectionSearchViewModelResult
    {
        public int? InspectionID { get; set; }
        public bool? Scheduled { get; set; }
        public bool? Running { get; set; }
        public bool? Paused { get; set; }
        public bool? Completed { get; set; }

        public int? RegionId { get; set; }
        public int? ContractId { get; set; }
        public int? AssetTypeId { get; set; }
        public int? AssetId { get; set; }
        public int? SystemUserId { get; set; }
        public int? CompanyId { get; set; }
        public DateTime? DateCreatedFrom { get; set; }
        public DateTime? DateCreatedTo { get; set; }
        public bool ArchivedAssetData { get; set; }
    }
}
