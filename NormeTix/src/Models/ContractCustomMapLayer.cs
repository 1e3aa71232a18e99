/*
 * A sqlite-net row linking a contract to a custom map layer, with an optional DeviceAlwaysOn flag.
 */
using SQLite;

namespace NormeTix.Models
{
    public class ContractCustomMapLayer : ITable
    {
        public const string TableNameConst = "ContractCustomMapLayer";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public int ContractID { get; set; }
        public int CustomMapLayerID { get; set; }
        /// <summary>
        /// Nullable bool, so it has three states: true, false or not set.
        /// </summary>
        public bool? DeviceAlwaysOn { get; set; }
    }
}
