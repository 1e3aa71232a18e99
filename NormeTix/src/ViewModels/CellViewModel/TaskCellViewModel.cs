/*
 * Cell view model whose constructor takes a task list item but keeps none of it.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels.CellViewModel
{
    public class TaskCellViewModel : MvxViewModel
    {
        public TaskCellViewModel(
            CapitalWorkTaskListItemViewModel capitalWorkTaskModel)
        {
        }
    }
}
