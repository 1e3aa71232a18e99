/*
 * Maps onto the CapitalWork table, adding its location as text.
 */
using SQLite;

namespace NormeTix.Models.Composite
{
    [Table("CapitalWork")]
    public class CapitalWorkWithWkt : CapitalWork
    {
        public string LocationWkt { get; set; }
    }
}
