/*
 * One permission entry: item and action identifiers and names, whether the action is allowed, and
 * an optional numeric Value.
 */
namespace NormeTix.Models.Composite
{
    public class Permission
    {
        public int? SourceTableID { get; set; }
        public string ItemName { get; set; }
        public int? ActionId { get; set; }
        public string ActionName { get; set; }
        public bool Allowed { get; set; }
        public int? Value { get; set; }
    }
}
