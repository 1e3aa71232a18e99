/*
 * Chooses a RecyclerView layout for each list item in two steps: GetItemViewType turns the item's
 * view model type into an integer code, and GetItemLayoutId turns that code into a layout
 * resource. The constants below must match in both methods.
 */
using NormeTix.ViewModels;
using MvvmCross.DroidX.RecyclerView.ItemTemplates;

namespace NormeTix.Droid
{
    public class ContainerItemSelector : IMvxTemplateSelector
    {
        /// <summary>
        /// Fallback layout for any code with no case below; it starts as the job layout.
        /// </summary>
        public int ItemTemplateId { get; set; } = Resource.Layout.job_list_item;

        private const int JobViewType = 1;
        private const int InspectionViewType = 2;
        private const int CapitalWorkTaskViewType = 3;

        public int GetItemLayoutId(int fromViewType)
        {
            switch (fromViewType)
            {
                case JobViewType:
                    return Resource.Layout.job_list_item;
                case InspectionViewType:
                    return Resource.Layout.integrated_inspection_list_item;
                case CapitalWorkTaskViewType:
                    return Resource.Layout.capital_work_task_list_item;
                default:
                    return this.ItemTemplateId;
            }
        }

        public int GetItemViewType(object forItemObject)
        {
            if (forItemObject is JobListItemViewModel)
            {
                return JobViewType;
            }

            if (forItemObject is InspectionListItemViewModel)
            {
                return InspectionViewType;
            }

            if (forItemObject is CapitalWorkTaskListItemViewModel)
            {
                return CapitalWorkTaskViewType;
            }

            // Any other item gets -1, which GetItemLayoutId sends to ItemTemplateId.
            return -1;
        }
    }
}
