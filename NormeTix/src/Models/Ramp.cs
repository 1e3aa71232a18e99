/*
 * Stores one ramp as a SQLite row, joining a ramp road to its parent road by their IDs, with
 * optional Forward and Reverse values and a free-text RampType.
 */
using SQLite;
using System;

namespace NormeTix.Models
{
    [Serializable]
    public class Ramp : ITable
    {

        #region IPrimaryKey implementation        
        public const string TableNameConst = "Ramp";
        public string TableName { get { return TableNameConst; } }
        [PrimaryKey]
        public int _id { get; set; }        
        #endregion

        #region Constructors

        public Ramp()
        {

        }

        #endregion

        #region Properties

        public int RampRoadID { get; set; }        
        public int ParentRoadID { get; set; }        
        public int? Forward { get; set; }        
        public int? Reverse { get; set; }        
        /// <summary>
        /// RampType is a string rather than a reference ID, so its values are not constrained here.
        /// </summary>
        public string RampType { get; set; }        
        public int Status { get; set; }        
        public long? Modified { get; set; }        
        public int ModifiedUserID { get; set; }        
        #endregion

    }
}
