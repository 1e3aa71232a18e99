/*
 * Pairs a parent intervention with a child intervention; one parent can have many children through
 * several rows.
 */
namespace NormeTix.Models
{
    using SQLite;

    public class InterventionChild : ITable
    {
        public const string TableNameConst = "InterventionChild";
        public string TableName => TableNameConst;

        [PrimaryKey] public int _id { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public int ParentInterventionID { get; set; }
        public int ChildInterventionID { get; set; }
    }
}
