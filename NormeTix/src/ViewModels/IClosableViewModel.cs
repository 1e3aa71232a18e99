using System.Threading.Tasks;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// A view model that its view closes on back.
    /// </summary>
    public interface IClosableViewModel
    {
        Task CloseCommandAction();
    }
}
