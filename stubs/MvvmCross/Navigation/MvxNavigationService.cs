// Stand-in for MvvmCross's navigation service. Each navigation constructs a new view model through the
// container (constructor injection); Prepare runs, Initialize starts as InitializeTask, and the
// registered IMvxViewPresenter (else a MvxViewPresenter) shows it. A navigation for a result completes
// when Close(viewModel, result) is called, or with the default result when its view is destroyed.
using System;
using System.Threading.Tasks;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation
{
    public class MvxNavigationService : IMvxNavigationService
    {
        private readonly IMvxViewPresenter _defaultPresenter = new MvxViewPresenter();

        private IMvxViewPresenter Presenter =>
            Mvx.IoCProvider.TryResolve<IMvxViewPresenter>(out var presenter) ? presenter : _defaultPresenter;

        public Task<bool> Navigate<TViewModel>() where TViewModel : IMvxViewModel => Navigate(Load<TViewModel>());

        public Task<bool> Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>
        {
            var viewModel = Load<TViewModel>();
            return Show(viewModel, () => viewModel.Prepare(param));
        }

        public async Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param) where TViewModel : IMvxViewModel<TParameter, TResult>
        {
            var viewModel = Load<TViewModel>();
            var closed = new TaskCompletionSource<object>();
            viewModel.CloseCompletionSource = closed;
            await Show(viewModel, () => viewModel.Prepare(param));
            try
            {
                return (TResult)await closed.Task;
            }
            catch (Exception)
            {
                return default;
            }
        }

        public Task<bool> Navigate(IMvxViewModel viewModel) => Show(viewModel, null);

        public Task<bool> Close(IMvxViewModel viewModel) => Presenter.Close(viewModel);

        public async Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result)
        {
            // Taken off the view model first, so destroying its view does not cancel the result.
            var closed = viewModel.CloseCompletionSource;
            viewModel.CloseCompletionSource = null;
            if (!await Close(viewModel))
            {
                viewModel.CloseCompletionSource = closed;
                return false;
            }
            closed?.TrySetResult(result);
            return true;
        }

        private static TViewModel Load<TViewModel>() where TViewModel : IMvxViewModel =>
            (TViewModel)Mvx.IoCProvider.IoCConstruct(typeof(TViewModel));

        private Task<bool> Show(IMvxViewModel viewModel, Action prepareWithParameter)
        {
            viewModel.Prepare();
            prepareWithParameter?.Invoke();
            viewModel.InitializeTask = MvxNotifyTask.Create(viewModel.Initialize);
            return Presenter.Show(new MvxViewModelInstanceRequest(viewModel));
        }
    }
}
