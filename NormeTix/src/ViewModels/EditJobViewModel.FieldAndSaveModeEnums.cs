/*
 * Declares the Field and SaveMode enums nested in the partial EditJobViewModel; the other regions
 * in this part are empty. The class is an MvvmCross view model that takes EditJobViewArguments in
 * and gives EditJobViewResult back, and it implements ITasksHandler.
 */
using static NormeTix.Constants;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using static NormeTix.ViewModels.EditJobViewModel;

namespace NormeTix.ViewModels
{
    public partial class EditJobViewModel : MvxViewModel<EditJobViewArguments, EditJobViewResult>, ITasksHandler
    {
        #region "Delegates"

        #region "Public"
        #endregion

        #region "Protected"
        #endregion

        #region "Private"
        #endregion

        #region "Events"
        #endregion

        #endregion

        #region "Enums"

        /// <summary>
        /// Names the job form's editable fields; members keep default underlying values, counting
        /// from zero in declaration order, so inserting or reordering one shifts the integer value
        /// of every member after it.
        /// </summary>
        public enum Field
        {
            Region,
            Contract,
            Council,
            Asset,
            Carriageway,
            StartPoint,
            EndPoint,
            StartDistancePast,
            EndDistancePast,
            ActivityCategory,
            Activity,
            Intervention,
            Length,
            Width,
            Quantity,
            Comments,
            Priority,
            Tasks,
            ChildJobQuantity,
            AssignedUser
        }

        /// <summary>
        /// Six ways a save can be requested; underlying values likewise run 0 to 5 in declaration
        /// order, so Incomplete is 0 and is what an unset SaveMode holds.
        /// </summary>
        public enum SaveMode
        {
            Incomplete,
            Complete,
            NoAction,
            AuditPass,
            AuditFail,
            Approve
        }

        #endregion

        #region "Structures"
        #endregion

        #region "Constants"
        #endregion

        #region "Variables"
        #endregion

        #region "Public Properties"
        #endregion

        #region "Protected Properties"
        #endregion

        #region "Private Properties"
        #endregion

        #region "Commands"
        #endregion

        #region "Constructors"
        #endregion

        #region "Methods"
        #endregion

        #region "Event Methods"
        #endregion

        #region "Overrides"
        #endregion

        #region "Implementation (ITasksHandler)"
        #endregion
    }
}
