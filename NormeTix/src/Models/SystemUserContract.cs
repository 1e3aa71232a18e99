/*
 * Links a system user to a contract by their IDs, and keeps a ShowInList flag on the link itself,
 * beside the usual status and modification fields.
 */
using System;
using SQLite;

namespace NormeTix.Models
{
    public class SystemUserContract : ITable
    {
        public const String TableNameConst = "SystemUserContract";
        public String TableName
        {
            get { return TableNameConst; }
        }
        
        [PrimaryKey]
        public int _id { get; set; }
        public int SystemUserID { get; set; }
        public int ContractID { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public Boolean ShowInList { get; set; }
    }
}
