/*
 * Holds the options an inspection list is opened with and the items it hands back; both types are
 * plain property bags, so each initializer below is what a caller gets by leaving that property
 * unset.
 */
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using MvvmCross;
using System.Linq.Expressions;
using NormeTix.Data;
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.InspectionList;
using NormeTix.Data.Repository;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using AutoMapper;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Location;
using MvvmCross.Plugin.Visibility;
using MvvmCross.ViewModels;
using Plugin.SecureStorage;
using NormeTix.Models;
using NormeTix.Models.Composite;

namespace NormeTix.ViewModels
{
    public class InspectionViewModelArguments
    {
        public InspectionFilter Filter { get; set; }
        /// <summary>
        /// Null by default, so no initial sort is given unless the caller picks one.
        /// </summary>
        public InspectionForListSortOrder? InitialSort { get; set; } = null;
        public bool ShowBackButton { get; set; }
        public string Title { get; set; }
        public bool InspectionForms { get; set; } = false;
        public InspectionType InspectionType { get; set;}
        public bool SyncWhenBrowsingLists { get; set; } = false;
        public bool SyncWhenDataUpdated { get; set; } = false;
        /// <summary>
        /// The parent record can be named by table with a unique id, a numeric id or both; all
        /// three start null.
        /// </summary>
        public string ParentSourceTableName { get; set; } = null;
        public string ParentSourceTableUniqueID { get; set; } = null;
        public int? ParentSourceTableID { get; set; } = null;
        /// <summary>
        /// Only used when there is no inspection group
        /// </summary>
        public NextID NextNewInspectionGroupID { get; set; }
        /// <summary>
        /// Only used when there is no inspection
        /// </summary>
        public NextID NextNewInspectionID { get; set; }
        /// <summary>
        /// Only used when there is no inspection
        /// </summary>
        public NextID NextNewInspectionActionID { get; set; }
        /// <summary>
        /// Asset views start off and must be enabled, while adding, filtering and adding to a
        /// container start on and must be turned off.
        /// </summary>
        public bool AllowViewInspectionsOnAsset { get; set; } = false;
        public bool AllowViewJobsOnAsset { get; set; } = false;
        public bool AllowAdd { get; set; } = true;
        public bool AllowFilter { get; set; } = true;
        public bool AllowAddToContainer { get; set; } = true;
        public bool MultiSelect { get; set; }
        /// <summary>
        /// The header title and confirm text have no default, so they are null unless set.
        /// </summary>
        public string MultiSelectHeaderTitle { get; set; } 
        public string MultiSelectConfirmText { get; set; }
        /// <summary>
        /// When true, this list is being opened from a contianer or a container context
        /// </summary>
        public bool ContainerSearch { get; set; }
        public string ChildItemTypeName { get; set; }
        public bool DisableMapTab { get; set; }
    }

    public class InspectionViewModelResult
    {
        /// <summary>
        /// Typed as container content, so each selected item exposes only its ID, UniqueID and
        /// container sort order; null until set.
        /// </summary>
        public IEnumerable<IContainerContentViewModel> SelectedInspections { get; set; }
    }
}
