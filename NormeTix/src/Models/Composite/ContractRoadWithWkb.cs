/*
 * Reads a ContractRoad row with its forward and reverse locations as bytes.
 */
using SQLite;
using System.Data.SqlTypes;

namespace NormeTix.Models.Composite
{
    [Table("ContractRoad")]
    public class ContractRoadWithWkb : ContractRoad
    {
        public byte[] ForwardLocationWkb { get; set; }
        public byte[] ReverseLocationWkb { get; set; }
    }
}
