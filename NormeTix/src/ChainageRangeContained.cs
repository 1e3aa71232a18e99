/*
 * Records which ends of one chainage range fall within another.
 */
namespace NormeTix
{
    public class ChainageRangeContained
    {
        public bool FromContained { get; set; }
        public bool ToContained { get; set; }
    }
}
