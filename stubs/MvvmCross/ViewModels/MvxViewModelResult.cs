// Stand-in for MvvmCross's view model that returns a result: a view destroyed before a result was
// given ends the waiting navigation with the default result.
using System.Threading.Tasks;

namespace MvvmCross.ViewModels
{
    public abstract class MvxViewModelResult<TResult> : MvxViewModel, IMvxViewModelResult<TResult>
    {
        public TaskCompletionSource<object> CloseCompletionSource { get; set; }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            if (viewFinishing)
                CloseCompletionSource?.TrySetCanceled();
            base.ViewDestroy(viewFinishing);
        }
    }
}
