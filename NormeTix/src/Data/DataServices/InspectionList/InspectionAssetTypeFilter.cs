/*
 * Carries one asset type's ID, name, prefix, colours and company name, plus four independent flags
 * named Scheduled, Running, Paused and Complete. It has no behaviour.
 */
namespace NormeTix.Data.DataServices.InspectionList
{
    public class InspectionAssetTypeFilter
    {
        public int AssetTypeID { get; set; }
        public string AssetTypeName { get; set; }
        public bool Scheduled { get; set; }
        public bool Running { get; set; }
        public bool Paused { get; set; }
        public bool Complete { get; set; }

        public string Prefix { get; set; }
        public string BackgroundColour { get; set; }
        public string ForegroundColour { get; set; }
        public string CompanyName { get; set; }
    }
}
