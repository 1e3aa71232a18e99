/*
 * Caches one instance of each of six view models and builds it lazily through the MvvmCross IoC
 * container the first time its property is read. Each getter checks its own backing field for null
 * and constructs only then, so repeated reads return the same object. ClearAllViewModels nulls
 * every field, so the next read of any property builds a new instance.
 */
using NormeTix.ViewModels;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace NormeTix
{
    public class ViewModelLocator
    {
        /// <summary>
        /// Backing caches for the lazy properties. Null means the view model has not been built yet
        /// or has been cleared.
        /// </summary>
        private DashboardViewModel _dashboardViewModel;
        private JobViewModel _jobViewModel;
        private InspectionViewModel _inspectionViewModel;
        private AssetViewModel _assetViewModel;
        private JobAssetViewModel _jobAssetViewModel;
        private AlertViewModel _alertsViewModel;

        /// <summary>
        /// Resets the fields listed below to null, so the next get of each matching property builds
        /// a fresh instance.
        /// </summary>
        public void ClearAllViewModels()
        {
            _dashboardViewModel = null;
            _jobViewModel = null;
            _inspectionViewModel = null;
            _assetViewModel = null;
            _jobAssetViewModel = null;
            _alertsViewModel = null;
        }

        public DashboardViewModel DashboardViewModel
        {
            get
            {
                if (_dashboardViewModel == null)
                {
                    // IoCConstruct makes a new object on every call and fills its constructor
                    // parameters from the container. Storing the result in this field is what
                    // keeps one instance per locator, and the same pattern repeats in each getter
                    // below.
                    _dashboardViewModel = Mvx.IoCProvider.IoCConstruct<DashboardViewModel>();
                }

                return _dashboardViewModel;
            }
        }

        public JobViewModel JobViewModel
        {
            get
            {
                if (_jobViewModel == null)
                {
                    _jobViewModel = Mvx.IoCProvider.IoCConstruct<JobViewModel>();
                }

                return _jobViewModel;
            }
        }

        public InspectionViewModel InspectionViewModel
        {
            get
            {
                if (_inspectionViewModel == null)
                {
                    _inspectionViewModel = Mvx.IoCProvider.IoCConstruct<InspectionViewModel>();
                }

                return _inspectionViewModel;
            }
        }

        public AssetViewModel AssetViewModel
        {
            get
            {
                if (_assetViewModel == null)
                {
                    _assetViewModel = Mvx.IoCProvider.IoCConstruct<AssetViewModel>();
                }

                return _assetViewModel;
            }
        }

        public JobAssetViewModel JobAssetViewModel
        {
            get
            {
                if (_jobAssetViewModel == null)
                {
                    _jobAssetViewModel = Mvx.IoCProvider.IoCConstruct<JobAssetViewModel>();
                }

                return _jobAssetViewModel;
            }
        }

        public AlertViewModel AlertViewModel
        {
            get
            {
                if (_alertsViewModel == null)
                {
                    // This field is named _alertsViewModel but backs the AlertViewModel property.
                    _alertsViewModel = Mvx.IoCProvider.IoCConstruct<AlertViewModel>();
                }

                return _alertsViewModel;
            }
        }
    }
}
