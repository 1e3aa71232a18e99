/*
 * Table row for a terminology entry, holding a Key and a DefaultValue under a Name; TableName
 * returns the constant.
 */
using System;
using SQLite;

namespace NormeTix.Models
{
    public class Terminology : ITable
    {
        public const String TableNameConst = "Terminology";
        public String TableName
        {
            get { return TableNameConst; }
        }
        
        [PrimaryKey]
        public int _id { get; set; }

        public string Name { get; set; }
        public string Key { get; set; }
        public string DefaultValue { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
    }
}
