using NormeTix.Models;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using SQLite;
using Xamarin.Essentials;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Options for showing a workflow screen.
    /// </summary>
    public class WorkflowViewModelArguments
    {
        /// <summary>
        /// If false, will add a padlock to the header for each workflow item or movement
        /// </summary>
        public bool CanEdit { get; set; }

        /// <summary>
        /// If a value greater than 0 is supplied, will filter all workflow items when editing
        /// </summary>
        public int ContractId { get; set; }

        /// <summary>
        /// Will hide the entire workflow.
        /// </summary>
        public bool HideWorkflow { get; set; }


        /// <summary>
        /// By inserting a setting?.Value (or string.empty), it will force an implementation for this to allow the display of any workflow. Empty string will 
        /// show all states.
        /// </summary>
        public string ContractSetting { get; set; }

        /// <summary>
        /// This will allow use to cycle to the next workflowitem event
        /// </summary>
        public string DefaultItemSetting { get; set; }

        /// <summary>
        /// This is the SourceTable for the workflow items
        /// </summary>
        public string SourceTable { get; set; }

        /// <summary>
        /// The source table Id
        /// </summary>
        public int? SourceTableId { get; set; }

        /// <summary>
        /// The source table UniqueId. If a guid is set in the source table, this is where we want to set it.
        /// </summary>
        public string SourceTableUniqueId { get; set; }
    }

    /// <summary>
    /// No fields; it only serves as the result type when navigating to the workflow screen.
    /// </summary>
    public class WorkflowViewModelResult
    {

    }

}
