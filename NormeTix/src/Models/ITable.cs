/*
 * Base for table entities: table name, id, status and modification stamp.
 */
namespace NormeTix.Models
{
    public interface ITable
    {
        string TableName { get; }
        int _id { get; set; }
        int Status { get; set; }
        long? Modified { get; set; }
        int ModifiedUserID { get; set; }
    }
}
