/*
 * A sqlite-net row that points at one item by table name, Action text and ItemID, with the item's
 * ContractID and ItemServerModified value beside the usual bookkeeping columns.
 */
using System;
using SQLite;

namespace NormeTix.Models
{
    public class CloudMessage : ITableUploadable
    {
        public const string TableNameConst = "CloudMessage";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public string Table { get; set; }
        public string Action { get; set; }
        public int ItemID { get; set; }
        public int ContractID { get; set; }
        public long? ItemServerModified { get; set; }
        /// <summary>
        /// Nullable, so a row can exist with no Sent value stored.
        /// </summary>
        public long? Sent { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public long? LastSync { get; set; }
        public string UniqueID { get; set; }
    }
}
