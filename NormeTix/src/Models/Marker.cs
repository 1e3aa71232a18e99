/*
 * Stores one named marker row belonging to a company. Beside its name, it has only the common
 * Status, Modified and ModifiedUserID columns.
 */
using SQLite;
using System;

namespace NormeTix.Models
{
    [Serializable]
    public class Marker : ITable
    {

        #region IPrimaryKey implementation        
        public const string TableNameConst = "Marker";
        public string TableName { get { return TableNameConst; } }
        [PrimaryKey]
        public int _id { get; set; }        
        #endregion

        #region Constructors

        public Marker()
        {

        }

        #endregion

        #region Properties

        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string Name { get; set; }
        public int CompanyID { get; set; }
        #endregion

    }
}
