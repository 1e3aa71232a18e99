/*
 * Maps an image tied to an inspection by numeric ID or by UniqueID, with its metadata stored as
 * JSON text.
 */
using Newtonsoft.Json;
using SQLite;
using System.Collections.Generic;

namespace NormeTix.Models
{
    public class AutoPilotImage : ITable
    {
        public const string TableNameConst = "AutoPilotImage";
        public string TableName
        {
            get { return TableNameConst; }
        }

        [SQLite.PrimaryKey]
        public int _id { get; set; }
        public string Name { get; set; }
        public int? InspectionId { get; set; }
        public string InspectionUniqueId { get; set; }
        public string Metadata { get; set; }
        public bool? FileUploaded { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        [Ignore]
        public byte[] Bytes { get; set; }
        [Ignore]
        public Dictionary<string, string> MetadataDictionary
        {
            // Each read deserializes Metadata afresh, so edits made to the returned dictionary are
            // lost unless it is assigned back. Assigning null stores the JSON text null, which
            // reads back as null.
            get { return Metadata == null ? null : JsonConvert.DeserializeObject<Dictionary<string, string>>(Metadata); }
            set { Metadata = JsonConvert.SerializeObject(value); }
        }
    }
}
