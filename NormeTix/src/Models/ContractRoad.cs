/*
 * A sqlite-net row placing a road, or a named section of it, on a contract, with optional chainage
 * ranges and location blobs for each direction, plus CopyInstance for duplicating a row.
 */
using SQLite;

namespace NormeTix.Models
{
    public class ContractRoad : ITableUploadable
    {
        public const string TableNameConst = "ContractRoad";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public int ContractID { get; set; }
        public int RoadID { get; set; }
        /// <summary>
        /// Chainage bounds are nullable ints per direction, so a range can be missing; EntireRoad
        /// is a separate flag.
        /// </summary>
        public int? ChainageFromForward { get; set; }
        public int? ChainageToForward { get; set; }
        public int? ChainageFromReverse { get; set; }
        public int? ChainageToReverse { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string SectionName { get; set; }
        public long? LastSync { get; set; }
        public string UniqueID { get; set; }
        public bool EntireRoad { get; set; }
        /// <summary>
        /// Stored as BLOB columns by sqlite-net.
        /// </summary>
        public byte[] ForwardLocation { get; set; }
        public byte[] ReverseLocation { get; set; }

        /// <summary>
        /// Copies every stored property, _id included, into a new object; the two byte arrays are
        /// shared, not duplicated, so editing their contents changes both. Add any new property
        /// here too.
        /// </summary>
        public ContractRoad CopyInstance()
        {
            ContractRoad copy = new ContractRoad
            {
                _id = _id,
                ChainageFromForward = ChainageFromForward,
                ChainageFromReverse = ChainageFromReverse,
                ChainageToForward = ChainageToForward,
                ChainageToReverse = ChainageToReverse,
                ContractID = ContractID,
                EntireRoad = EntireRoad,
                RoadID = RoadID,
                SectionName = SectionName,
                UniqueID = UniqueID,
                LastSync = LastSync,
                Modified = Modified,
                ForwardLocation = ForwardLocation,
                ReverseLocation = ReverseLocation,
                ModifiedUserID = ModifiedUserID,
                Status = Status
            };

            return copy;
        }
    }
}
