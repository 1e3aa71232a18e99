/*
 * Maps onto the CapitalWorkTask table, adding its location as bytes.
 */
using SQLite;

namespace NormeTix.Models.Composite
{
    [Table("CapitalWorkTask")]
    public class CapitalWorkTaskWithWkb : CapitalWorkTask
    {
        public byte[] LocationWkb { get; set; }
    }
}
