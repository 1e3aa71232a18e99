/*
 * A bindable pair of class name and id, used as a class row in the asset filter's list of classes
 * and types.
 */
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    public class AssetFilterAssetClassViewModel : MvxViewModel
    {
        private string _name;
        private int _id;
        public string Name { 
            get => _name;
            set => SetProperty(ref _name, value);
        }
        public int Id {
            get => _id;
            set => SetProperty(ref _id, value);
        }
    }
}
