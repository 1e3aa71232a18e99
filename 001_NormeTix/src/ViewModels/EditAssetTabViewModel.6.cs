using Acr.UserDialogs;
using NormeTix.Business.Helpers;
using NormeTix.BusinessLogic.DataAccess;
using NormeTix.BusinessLogic.Helpers;
using NormeTix.BusinessLogic.ImageHelpers;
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
