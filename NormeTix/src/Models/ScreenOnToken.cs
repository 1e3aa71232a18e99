/*
 * Declares an empty class whose instances carry no data, so only their identity distinguishes
 * them.
 */
namespace NormeTix.Models
{
   public class ScreenOnToken
    {
        public ScreenOnToken()
        {
        }
    }
}
