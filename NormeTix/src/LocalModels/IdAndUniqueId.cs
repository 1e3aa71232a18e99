/*
 * Pairs a record's integer Id with its string UniqueId.
 */
namespace NormeTix.LocalModels
{
    public class IdAndUniqueId
    {
        public int Id { get; set; }
        public string UniqueId { get; set; }
    }
}
