/*
 * Stores one response row keyed by road class and intervention. It gives a ResponseValue with an
 * optional ResponseUnit, plus an optional hazard code, date, hazard response link and priority.
 */
using SQLite;
using System;

namespace NormeTix.Models
{
    [Serializable]
    public class Response : ITable
    {

        #region IPrimaryKey implementation        
        public const string TableNameConst = "Response";
        public string TableName { get { return TableNameConst; } }
        [PrimaryKey]
        public int _id { get; set; }        
        #endregion

        #region Constructors

        public Response()
        {

        }

        #endregion

        #region Properties

        public int RoadClass { get; set; }        
        public int InterventionID { get; set; }        
        /// <summary>
        /// ResponseValue and ResponseUnit are separate nullable columns, so a value can be stored
        /// with no unit beside it.
        /// </summary>
        public long? ResponseValue { get; set; }        
        public int? ResponseUnit { get; set; }        
        public string HazardCode { get; set; }        
        public int Status { get; set; }        
        public long? Modified { get; set; }        
        public int ModifiedUserID { get; set; }        
        public long? ResponseDate { get; set; }        
        public int? HazardResponseID { get; set; }        
        public int? Priority { get; set; }        
        #endregion

    }
}
