/*
 * Links a system user to a council by their IDs, with the status and modification fields found on
 * the other table models.
 */
using System;
using SQLite;

namespace NormeTix.Models
{
    public class SystemUserCouncil : ITable
    {
        public const String TableNameConst = "SystemUserCouncil";
        public String TableName
        {
            get { return TableNameConst; }
        }
        
        [PrimaryKey]
        public int _id { get; set; }
        public int SystemUserID { get; set; }
        public int CouncilID { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
    }
}
