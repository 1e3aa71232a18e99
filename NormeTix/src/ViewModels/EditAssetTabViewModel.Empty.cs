using Acr.UserDialogs;
using NormeTix.Models;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using Newtonsoft.Json;

namespace NormeTix.ViewModels
{
    public partial class EditAssetTabViewModel : MvxViewModel<EditAssetViewArguments, EditAssetViewResult>, IClosableViewModel
    {
    }
}
