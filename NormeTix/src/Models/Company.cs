/*
 * A sqlite-net row for a company, holding its licence count, endpoint URL, password policy
 * settings, login attempt limit, display formats and default latitude and longitude.
 */
using SQLite;

namespace NormeTix.Models
{
    public class Company : ITable
    {
        public const string TableNameConst = "Company";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public string Name { get; set; }
        public int Status { get; set; }
        public int DeviceLicenses { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string EndPointURL { get; set; }
        /// <summary>
        /// The password policy columns are nullable, so each one can be left with no stored value,
        /// which is kept apart from zero or false.
        /// </summary>
        public int? MinimumPasswordAge { get; set; }
        public int? MaximumPasswordAge { get; set; }
        public int? PasswordHistoryCount { get; set; }
        public int? MinimumPasswordLength { get; set; }
        public bool? PasswordCheckLowerCase { get; set; }
        public bool? PasswordCheckUpperCase { get; set; }
        public bool? PasswordCheckNumber { get; set; }
        public bool? PasswordCheckSymbol { get; set; }
        public int? PasswordCheckRequiredGroups { get; set; }
        public string EMMSUserName { get; set; }
        public string EMMSPassword { get; set; }
        public int? MaxLoginAttempts { get; set; }
        public string Abbreviation { get; set; }
        public int AuthMethod { get; set; }
        public string FormatDate { get; set; }
        public string FormatTime { get; set; }
        public string FormatCurrencySymbol { get; set; }
        /// <summary>
        /// Latitude and longitude are separate nullable doubles; either can be null on its own, so
        /// readers should check both before using a position.
        /// </summary>
        public double? DefaultLatitude { get; set; }
        public double? DefaultLongitude { get; set; }

    }
}
