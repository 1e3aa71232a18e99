/*
 * A sqlite-net row linking a road to a council, with optional forward and reverse chainage ranges
 * and an LRS flag.
 */
using SQLite;

namespace NormeTix.Models
{
    public class CouncilRoad : ITable
    {
        public const string TableNameConst = "CouncilRoad";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public int RoadID { get; set; }
        public int CouncilID { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        /// <summary>
        /// Each bound is nullable on its own, so a range may lack its start or end.
        /// </summary>
        public int? ChainageFromForward { get; set; }
        public int? ChainageToForward { get; set; }
        public int? ChainageFromReverse { get; set; }
        public int? ChainageToReverse { get; set; }
        public bool? LRS { get; set; }

    }
}
