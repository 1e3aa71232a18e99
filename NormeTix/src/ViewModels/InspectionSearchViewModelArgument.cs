/*
 * Holds the inspection search criteria as plain settable properties with no logic. Nullable flags
 * and ids give each criterion a third, unset state, and how each one is applied depends on the
 * code that reads it.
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
    public class InspectionSearchViewModelArgument
    {
        public int? InspectionID { get; set; }
        public bool? Scheduled { get; set; }
        public bool? Running { get; set; }
        public bool? Paused { get; set; }
        public bool? Completed { get; set; }
        public int? RegionId { get; set; }
        public int? ContractId { get; set; }
		/// <summary>
		/// InspectionSearchViewModelResult has no property of this name.
		/// </summary>
		public int? OnlyAllowedContractID { get; set; }
        public int? AssetTypeId { get; set; }
        public int? AssetId { get; set; }
        public int? SystemUserId { get; set; }
        public int? CompanyId { get; set; }
        public DateTime? DateCreatedFrom { get; set; }
        public DateTime? DateCreatedTo { get; set; }
        /// <summary>
        /// Unlike the nullable flags above, this is a plain bool and is false unless set.
        /// </summary>
        public bool ArchivedAssetData { get; set; }
    }
}
