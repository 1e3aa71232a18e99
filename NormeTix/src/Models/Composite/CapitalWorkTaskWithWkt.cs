/*
 * Maps onto the CapitalWorkTask table, adding its location as text.
 */
using SQLite;

namespace NormeTix.Models.Composite
{
    [Table("CapitalWorkTask")]
    public class CapitalWorkTaskWithWkt : CapitalWorkTask
    {
        public string LocationWkt { get; set; }
    }
}
