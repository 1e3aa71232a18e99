/*
 * Holds a group record that ties an inspection type to an optional contract and an optional route.
 */
namespace NormeTix.Models
{
    using System;
    using SQLite;

    public class InspectionGroup : ITableUploadable, ITable, ICloneable
    {
        public const string TableNameConst = "InspectionGroup";
        public string TableName => TableNameConst;

        [PrimaryKey] public int _id { get; set; }
        public int InspectionTypeID { get; set; }
        public int? ContractID { get; set; }
        public int? InspectionRouteID { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string UniqueID { get; set; }
        public long? LastSync { get; set; }

        /// <summary>
        /// A shallow copy is complete here because every property is a value, a nullable value or
        /// an immutable string.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
