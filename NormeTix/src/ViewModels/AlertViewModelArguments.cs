/*
 * Declares an empty class with no members, so its instances carry no data.
 */
namespace NormeTix.ViewModels
{
    public class AlertViewModelArguments
    {
    }
}
