/*
 * Carries a URL, title, property dictionary and method into a view model that exposes them
 * read-only to a browser view and closes itself with an empty result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static NormeTix.DatabaseValue;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    public class BrowserViewModelArguments
    {
        public string URL { get; set; }
        public string Title { get; set; }
        public Dictionary<string,string> Properties { get; set; }
        public HttpMethod Method { get; set; }
    }
    /// <summary>
    /// Has no members, so closing hands no data back to the caller.
    /// </summary>
    public class BrowserViewModelResult
    {

    }
    public class BrowserViewModel : MvxViewModel<BrowserViewModelArguments, BrowserViewModelResult>, IClosableViewModel
    {
        #region Declarations

        private BrowserViewModelArguments _parameter;
        private readonly IMvxNavigationService _navigationService;

        #endregion

        #region Constructor

        public BrowserViewModel(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        #endregion

        #region Lifecycle

        /// <summary>
        /// Stores the navigation argument. The properties below read from it, so Prepare must run
        /// before any of them is used.
        /// </summary>
        public override void Prepare(BrowserViewModelArguments parameter)
        {
            _parameter = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
        }
        #endregion
        #region Commands
        /// <summary>
        /// A new async command is created on each read; it awaits closing this view model through
        /// navigation.
        /// </summary>
        public IMvxCommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);

        public async Task CloseCommandAction()
        {
            await _navigationService.Close(this);
        }
        #endregion
        #region Properties
        public string URL => _parameter.URL;
        public string Title => _parameter.Title;

        public Dictionary<string, string> Properties => _parameter.Properties;
        public HttpMethod Method => _parameter.Method;

        #endregion
    }
}
