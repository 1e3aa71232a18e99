/*
 * Flat row pairing an asset with the contract road it lies on, carrying asset fields, contract
 * road and road IDs, chainages for the forward and reverse directions, alert notes from both the
 * asset and the contract, and a few asset type values. ToString builds a one-line label from code,
 * name, section and type.
 */
using SQLite;
using System;
namespace NormeTix.Models.Composite
{
    public class AssetWithContractRoad 
    {
        public int AssetID { get; set; }
        public string AssetUniqueID { get; set; }
        public string AssetCode { get; set; }
        public string AssetBarcode { get; set; }
        public string AssetName { get; set; }
        public int AssetTypeID { get; set; }
        public int AssetClassificationID { get; set; }
        public int? AssetParentAssetID { get; set; }
        public int? AssetDirection { get; set; }
        public int? AssetChainageFrom { get; set; }
        public int? AssetCompanyID { get; set; }

        public string AlertNotes { get; set; }
        public string ContractAlertNotes { get; set; }

        public int? ContractRoadID { get; set; }
        public string ContractRoadUniqueID { get; set; }

        public string ContractRoadSectionName { get; set; }
        public int? ContractAssetStatus { get; set; }
        public int? ContractRoadStatus { get; set; }

        /// <summary>
        /// Chainages are kept per direction, a from and a to for forward and for reverse, all
        /// nullable.
        /// </summary>
        public int? ChainageFromForward { get; set; }
        public int? ChainageToForward { get; set; }
        public int? ChainageToReverse { get; set; }
        public int? ChainageFromReverse { get; set; }
        public int? RoadID { get; set; }
        public int? ContractID { get; set; }

        public string RoadUniqueID { get; set; }
        public DatabaseValue.AssetStage? Stage { get; set; }

        public int AssetWithContractRoadID { get; set; }
        public string AssetTypeName { get; set; }
        public int? AssetTypeAutoPilotPhoto { get; set; }

        public override string ToString()
        {
            // Null parts drop out because string concatenation treats null as empty: code "A1",
            // name "Pump", section "North", type "Valve" gives "A1 Pump (North) (Valve)", and code
            // "A1" with no name gives "A1 " before Trim cuts it to "A1".
            return (AssetCode + (AssetCode != null ? " " : "") + AssetName + (ContractRoadSectionName != null ? " (" + ContractRoadSectionName + ")" : "") + (AssetTypeName != null ? " (" + AssetTypeName + ")" : "")).Trim();
        }
    }
}
