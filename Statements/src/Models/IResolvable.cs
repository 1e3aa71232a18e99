/*
 * Anything with a bool Result that can be read and set.
 */
namespace Statements.Models
{
    public interface IResolvable
    {
        bool Result { get; set; }
    }
}
