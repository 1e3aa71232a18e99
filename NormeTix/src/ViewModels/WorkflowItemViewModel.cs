/*
 * Wraps one workflow item for display, together with the movement that leads to it when there is
 * one. The constructor copies the item's code, name and behaviour and turns its hex colours into
 * colours. The movement decides whether a comment is asked for and which reference list applies. A
 * tap runs the callback given in the arguments with this instance, so the owner can act on the
 * chosen item.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using NormeTix.Models;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Carries the callback run on tap; leaving it null gives the item no command.
    /// </summary>
    public class WorkflowItemViewModelArguments
    {
        public Func<WorkflowItemViewModel, Task> TapCommand { get; set; }
    }

    public class WorkflowItemViewModel : MvxViewModel
    {
        private readonly WorkflowItemViewModelArguments _parameter;
        private readonly WorkflowItem _workflowItem;
        private readonly WorkflowItemMovement _workflowItemMovement;
        public WorkflowItemViewModel(WorkflowItem workflowItem, WorkflowItemMovement workflowItemMovement, WorkflowItemViewModelArguments parameter)
        {
            _parameter = parameter;
            _workflowItem = workflowItem;
            _workflowItemMovement = workflowItemMovement;
            Code = _workflowItem.Code;
            Name = _workflowItem.Name;
            Behaviour = _workflowItem.Behaviour;
            // An empty colour falls back to its default, and any failure while converting either
            // colour resets both to the defaults.
            try
            {
                BackgroundColour = string.IsNullOrWhiteSpace(workflowItem?.BackColour)
                    ? Colour.NormeTixGreen
                    : Xamarin.Essentials.ColorConverters.FromHex(workflowItem.BackColour);
                ForegroundColour = string.IsNullOrWhiteSpace(workflowItem?.ForeColour)
                    ? Colour.White
                    : Xamarin.Essentials.ColorConverters.FromHex(workflowItem.ForeColour);
            }
            catch (Exception)
            {
                //Ignore error - colours are not applicable on iOS, use defaults instead
                BackgroundColour = Colour.NormeTixGreen;
                ForegroundColour = Colour.White;
            }
        }

        public ICommand TapCommand
        {
            get
            {
                // Each read builds a new command, and the result is null when no callback was
                // supplied, so no tap action is bound.
                return _parameter.TapCommand == null ? null : new MvxAsyncCommand(async () =>
                 {
                     await _parameter.TapCommand(this);
                 });
            }
        }

        public int WorkflowItemID => _workflowItem._id;

        private string _code;

        public string Code
        {
            get => _code;
            set => SetProperty(ref _code, value);
        }

        private string _name;

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private System.Drawing.Color _backgroundColour;

        public System.Drawing.Color BackgroundColour
        {
            get => _backgroundColour;
            set => SetProperty(ref _backgroundColour, value);
        }

        private int? _behaviour;

        public int? Behaviour
        {
            get => _behaviour;
            set => SetProperty(ref _behaviour, value);
        }

        private System.Drawing.Color _foregroundColour;

        public System.Drawing.Color ForegroundColour
        {
            get => _foregroundColour;
            set => SetProperty(ref _foregroundColour, value);
        }

        /// <summary>
        /// No comment is asked for when there is no movement or when the movement has a reference
        /// list; otherwise the movement's Comment value is cast to the comment kind.
        /// </summary>
        public DatabaseValue.WorkflowItemMovementComment CommentRequired => _workflowItemMovement?.ReferenceID != null || _workflowItemMovement == null ? DatabaseValue.WorkflowItemMovementComment.NoComment : (DatabaseValue.WorkflowItemMovementComment)_workflowItemMovement.Comment;

        /// <summary>
        /// Null when there is no movement, so no reference list is offered for this item.
        /// </summary>
        public int? ReferenceID => _workflowItemMovement?.ReferenceID;

        private string _comment;

        public string Comment
        {
            get => _comment;
            set => SetProperty(ref _comment, value);
        }

        private string _selectedReferenceItemValue;

        public string SelectedReferenceItemValue
        {
            get => _selectedReferenceItemValue;
            set => SetProperty(ref _selectedReferenceItemValue, value);
        }
    }
}
