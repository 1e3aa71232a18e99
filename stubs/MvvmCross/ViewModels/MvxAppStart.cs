// Stand-in for MvvmCross's app start: Start navigates to the first view model.
using System.Threading.Tasks;
using MvvmCross.Navigation;

namespace MvvmCross.ViewModels
{
    public interface IMvxAppStart
    {
        void Start(object hint = null);
        Task StartAsync(object hint = null);
    }

    public abstract class MvxAppStart : IMvxAppStart
    {
        /// <summary>
        /// The application argument is ignored here. MvvmCross's app start also runs the
        /// application's startup before it navigates to the first view model.
        /// </summary>
        protected MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
        {
            NavigationService = navigationService;
        }

        protected IMvxNavigationService NavigationService { get; }

        public void Start(object hint = null) => StartAsync(hint).GetAwaiter().GetResult();

        public Task StartAsync(object hint = null) => NavigateToFirstViewModel(hint);

        protected abstract Task NavigateToFirstViewModel(object hint = null);
    }
}
