/*
 * Reads a ContractRoad row with its forward and reverse locations as text.
 */
using SQLite;

namespace NormeTix.Models.Composite
{
    [Table("ContractRoad")]
    public class ContractRoadWithWkt : ContractRoad
    {
        public string ForwardLocationWkt { get; set; }
        public string ReverseLocationWkt { get; set; }
    }
}
