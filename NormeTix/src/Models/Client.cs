/*
 * A sqlite-net row for a client: contact details, postal address and comments, with the Status,
 * Modified, ModifiedUserID, UniqueID and LastSync columns shared by the other row models here.
 */
using SQLite;

namespace NormeTix.Models
{
    public class Client : ITableUploadable
    {
        /// <summary>
        /// Matches the class name, which sqlite-net uses as the table name when no Table attribute
        /// is given; the instance property below returns the same text.
        /// </summary>
        public const string TableNameConst = "Client";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string UniqueID { get; set; }
        public int OwnerCompanyID { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string Suburb { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string Postcode { get; set; }
        public string Comments { get; set; }
        public int? CompanyID { get; set; }
        public long? LastSync { get; set; }

    }
}
