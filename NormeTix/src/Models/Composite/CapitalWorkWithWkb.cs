/*
 * Maps onto the CapitalWork table, adding its location as bytes.
 */
using SQLite;

namespace NormeTix.Models.Composite
{
    [Table("CapitalWork")]
    public class CapitalWorkWithWkb : CapitalWork
    {
        public byte[] LocationWkb { get; set; }
    }
}
