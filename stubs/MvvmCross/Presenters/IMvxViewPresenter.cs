// Stand-in for MvvmCross's view presenter: the hook a device implements to be told of each show and
// close. Like real views, it calls the view model's View* lifecycle methods.
using System.Threading.Tasks;
using MvvmCross.ViewModels;

namespace MvvmCross.Presenters
{
    public interface IMvxViewPresenter
    {
        Task<bool> Show(MvxViewModelRequest request);
        Task<bool> Close(IMvxViewModel viewModel);
    }
}
