/*
 * Sorts stored files into media (0) or documents (1).
 */
namespace NormeTix.Models
{
    public enum FileType
    {
        Media = 0,
        Document = 1
    }
}
