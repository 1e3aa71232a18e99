/*
 * Table row for a specification, owned by a company and able to be archived; like the other ITable
 * models, TableName returns its TableNameConst constant.
 */
using System;
using SQLite;

namespace NormeTix.Models
{
    public class Specification : ITable
    {
        public const String TableNameConst = "Specification";
        public String TableName
        {
            get { return TableNameConst; }
        }
        
        [PrimaryKey]
        public int _id { get; set; }
        public String Name { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public int CompanyID { get; set; }
        public Boolean IsArchived { get; set; }
    }
}
