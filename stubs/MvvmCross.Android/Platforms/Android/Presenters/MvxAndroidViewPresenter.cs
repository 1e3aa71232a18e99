// Stands in for MvvmCross's Android platform: the view presenter. Each view model type has the
// activity or fragment class in the view assemblies that derives from MvxActivity<TViewModel> or
// MvxFragment<TViewModel>.
// - An activity is shown by StartActivity with an Intent naming its class; the device makes the
//   activity and runs its lifecycle, and MvxActivity.OnCreate takes the view model from the Intent.
//   Closing it calls Finish, for the device to take it through OnPause, OnStop and OnDestroy.
// - A fragment is made here, given the view model, and added to the host activity's fragment
//   manager (which runs its lifecycle); closing it removes it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using global::Android.App;
using global::Android.Content;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Presenters
{
    public class MvxAndroidViewPresenter : IMvxViewPresenter
    {
        private static readonly ConditionalWeakTable<Intent, IMvxViewModel> _intentViewModels = new ConditionalWeakTable<Intent, IMvxViewModel>();

        /// <summary>The activities made and not yet destroyed, the top one last.</summary>
        internal static List<MvxActivity> Activities { get; } = new List<MvxActivity>();

        private readonly Dictionary<Type, Type> _viewTypes;

        public MvxAndroidViewPresenter(IEnumerable<Assembly> viewAssemblies)
        {
            _viewTypes = viewAssemblies.SelectMany(assembly => assembly.GetTypes())
                .Where(type => !type.IsAbstract && !type.ContainsGenericParameters && ViewModelTypeOf(type) != null)
                .GroupBy(ViewModelTypeOf)
                .ToDictionary(views => views.Key, views => views.First());
        }

        /// <summary>The view class shown for this view model type, or null.</summary>
        public Type ViewTypeFor(Type viewModelType) => _viewTypes.TryGetValue(viewModelType, out var viewType) ? viewType : null;

        internal static IMvxViewModel ViewModelFor(Intent intent) => intent != null && _intentViewModels.TryGetValue(intent, out var viewModel) ? viewModel : null;

        public Task<bool> Show(MvxViewModelRequest request)
        {
            var viewModel = ((MvxViewModelInstanceRequest)request).ViewModelInstance;
            var viewType = ViewTypeFor(viewModel.GetType());
            if (viewType == null)
            {
                Console.Error.WriteLine($"No view for {viewModel.GetType().Name}");
                return Task.FromResult(false);
            }
            if (typeof(MvxFragment).IsAssignableFrom(viewType))
                return Task.FromResult(ShowFragment((MvxFragment)Activator.CreateInstance(viewType), request));
            var intent = new Intent(Application.Context, viewType);
            _intentViewModels.Add(intent, viewModel);
            Application.Context.StartActivity(intent);
            return Task.FromResult(true);
        }

        public Task<bool> Close(IMvxViewModel viewModel)
        {
            var activity = Activities.LastOrDefault(a => a.ViewModel == viewModel);
            if (activity != null)
            {
                activity.Finish();
                return Task.FromResult(true);
            }
            foreach (var host in Activities)
            {
                var fragment = host.SupportFragmentManager.Fragments.OfType<IMvxFragmentView>().FirstOrDefault(f => f.ViewModel == viewModel);
                if (fragment != null)
                {
                    host.SupportFragmentManager.BeginTransaction().Remove((MvxFragment)fragment).Commit();
                    return Task.FromResult(true);
                }
            }
            return Task.FromResult(false);
        }

        private static bool ShowFragment(MvxFragment fragment, MvxViewModelRequest request)
        {
            var viewModel = ((MvxViewModelInstanceRequest)request).ViewModelInstance;
            var attribute = (fragment as IMvxOverridePresentationAttribute)?.PresentationAttribute(request) as MvxFragmentPresentationAttribute
                ?? ChooseAttribute(fragment.GetType().GetCustomAttributes<MvxFragmentPresentationAttribute>().ToList());
            var host = Activities.LastOrDefault(a => attribute.ActivityHostViewModelType?.IsInstanceOfType(a.ViewModel) ?? true) ?? Activities.LastOrDefault();
            if (host == null)
            {
                Console.Error.WriteLine($"No activity to show {fragment.GetType().Name} in");
                return false;
            }
            if (host.SupportFragmentManager.Fragments.OfType<IMvxFragmentView>().Any(f => f.ViewModel == viewModel))
                return true;
            fragment.ViewModel = viewModel;
            var transaction = host.SupportFragmentManager.BeginTransaction();
            if (attribute is MvxTabLayoutPresentationAttribute tab)
                transaction.Add(tab.ViewPagerResourceId, fragment, tab.Title);
            else
                transaction.Replace(attribute.FragmentContentId, fragment);
            if (attribute.AddToBackStack)
                transaction.AddToBackStack(null);
            transaction.Commit();
            return true;
        }

        /// <summary>The attribute for a host activity that is showing (the top one first), else one with no host, else the first.</summary>
        private static MvxFragmentPresentationAttribute ChooseAttribute(List<MvxFragmentPresentationAttribute> attributes) =>
            Enumerable.Reverse(Activities).SelectMany(a => attributes.Where(attribute => attribute.ActivityHostViewModelType?.IsInstanceOfType(a.ViewModel) == true)).FirstOrDefault()
            ?? attributes.FirstOrDefault(attribute => attribute.ActivityHostViewModelType == null)
            ?? attributes.FirstOrDefault()
            ?? new MvxFragmentPresentationAttribute();

        private static Type ViewModelTypeOf(Type viewType)
        {
            for (var type = viewType; type != null; type = type.BaseType)
            {
                if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(MvxActivity<>) || type.GetGenericTypeDefinition() == typeof(MvxFragment<>)))
                    return type.GetGenericArguments()[0];
            }
            return null;
        }
    }
}
