/*
 * Table row for a system user, with licence, login, password and visibility settings. TableName
 * returns the TableNameConst constant, as on the other ITable models.
 */
using System;
using SQLite;

namespace NormeTix.Models
{
    public class SystemUser : ITable
    {
        public const String TableNameConst = "SystemUser";
        public String TableName
        {
            get { return TableNameConst; }
        }
        
        [PrimaryKey]
        public int _id { get; set; }
        public int CompanyID { get; set; }
        public string Name { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        /// <summary>
        /// DeviceLicenses is a byte, so it holds 0 to 255; WebsiteTimeout is a nullable byte with
        /// the same range.
        /// </summary>
        public byte DeviceLicenses { get; set; }
        public byte? WebsiteTimeout { get; set; }
        public bool Inactive { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public bool SeeAllContracts { get; set; }
        public bool SeeAllCouncils { get; set; }
        public bool ChangePassword { get; set; }
        public int? LoginAttempts { get; set; }
        public bool? ExemptFromPasswordExpiry { get; set; }
        public bool? AllowMultipleLogins { get; set; }
        public long? LastSync { get; set; }
        public bool? IsLocked { get; set; }
        public bool? Role { get; set; }

        /// <summary>
        /// Null names become empty, so a user with no first or last name shows as a single space.
        /// </summary>
        public override string ToString()
        {
            return Firstname + " " + Lastname;
        }
    }
}
