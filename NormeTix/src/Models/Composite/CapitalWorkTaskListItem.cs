/*
 * Extends the capital work task row read with its location bytes by the names, codes and colours
 * used to list it: assigned company and user, capital work name, asset and material asset codes,
 * asset type prefix and colours, unit name and completed quantity.
 */
using SQLite;
using System;

namespace NormeTix.Models.Composite
{
    public class CapitalWorkTaskListItem : CapitalWorkTaskWithWkb
    {
        public string AssignedCompanyAbbreviation { get; set; }

        public string AssignedUserName { get; set; }

        public int? AssignedCompanyID { get; set; }

        public String CapitalWorkName { get; set; }

        public String AssetCode { get; set; }

        public String MaterialAssetCode { get; set; }

        public String AssetName { get; set; }

        public String AssetTypePrefix { get; set; }

        public String AssetTypeForegroundColour { get; set; }

        public String AssetTypeBackgroundColour { get; set; }

        public String HoldPointPassedUserName { get; set; }

        public string UnitName { get; set; }

        public bool TimesheetHasQuantity { get; set; }

        public decimal? CompletedQuantity { get; set; }

        public int? ContainerSortOrder { get; set; }

        public int? RegionID { get; set; }

        public int? ContractID { get; set; }
    }
}
