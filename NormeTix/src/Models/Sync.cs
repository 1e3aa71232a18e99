/*
 * Sync state keyed by Name, so each name holds one row of last sync values and an id.
 */
using SQLite;

namespace NormeTix.Models
{
    public class Sync
    {
        [PrimaryKey]
        public string Name { get; set; }
        public long LastSync { get; set; } 
        public long? LastUploadSync { get; set; }
        public int? LastSyncID { get; set; }
    }
}
