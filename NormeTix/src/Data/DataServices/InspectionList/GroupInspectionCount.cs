/*
 * Pairs a group ID with a count, with no behaviour.
 */
namespace NormeTix.Data.DataServices.InspectionList
{
    public class GroupInspectionCount
    {
        public int GroupId { get; set; }
        public int Count { get; set; }
    }
}
