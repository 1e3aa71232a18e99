// Stands in for MvvmCross's view presenter, used when none is registered: a stack of shown view models whose lifecycle it
// drives as a one-screen device would. A device may derive from it and show Top.
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.ViewModels;

namespace MvvmCross.Presenters
{
    public class MvxViewPresenter : IMvxViewPresenter
    {
        private readonly List<IMvxViewModel> _stack = new List<IMvxViewModel>();

        public IMvxViewModel Top
        {
            get
            {
                lock (_stack)
                    return _stack.Count == 0 ? null : _stack[_stack.Count - 1];
            }
        }

        public virtual Task<bool> Show(MvxViewModelRequest request)
        {
            var viewModel = ((MvxViewModelInstanceRequest)request).ViewModelInstance;
            var below = Top;
            below?.ViewDisappearing();
            lock (_stack)
                _stack.Add(viewModel);
            viewModel.ViewCreated();
            viewModel.ViewAppearing();
            below?.ViewDisappeared();
            viewModel.ViewAppeared();
            return Task.FromResult(true);
        }

        public virtual Task<bool> Close(IMvxViewModel viewModel)
        {
            var wasTop = Top == viewModel;
            viewModel.ViewDisappearing();
            lock (_stack)
                _stack.Remove(viewModel);
            var below = wasTop ? Top : null;
            below?.ViewAppearing();
            viewModel.ViewDisappeared();
            viewModel.ViewDestroy();
            below?.ViewAppeared();
            return Task.FromResult(true);
        }
    }
}
