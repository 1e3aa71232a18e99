// Stand-in for MvvmCross's view-model base. The view calls the View* methods; navigation calls Prepare
// and starts Initialize as InitializeTask.
using System.Threading.Tasks;

namespace MvvmCross.ViewModels
{
    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        public virtual void ViewCreated()
        {
        }

        public virtual void ViewAppearing()
        {
        }

        public virtual void ViewAppeared()
        {
        }

        public virtual void ViewDisappearing()
        {
        }

        public virtual void ViewDisappeared()
        {
        }

        public virtual void ViewDestroy(bool viewFinishing = true)
        {
        }

        public void SaveState(IMvxBundle state) => SaveStateToBundle(state);

        public void ReloadState(IMvxBundle state) => ReloadFromBundle(state);

        protected virtual void SaveStateToBundle(IMvxBundle bundle)
        {
        }

        protected virtual void ReloadFromBundle(IMvxBundle state)
        {
        }

        public virtual void Prepare()
        {
        }

        public virtual Task Initialize() => Task.CompletedTask;

        public MvxNotifyTask InitializeTask { get; set; }
    }

    public abstract class MvxViewModel<TParameter> : MvxViewModel, IMvxViewModel<TParameter>
    {
        public abstract void Prepare(TParameter parameter);
    }

    public abstract class MvxViewModel<TParameter, TResult> : MvxViewModelResult<TResult>, IMvxViewModel<TParameter, TResult>
    {
        public abstract void Prepare(TParameter parameter);
    }
}
