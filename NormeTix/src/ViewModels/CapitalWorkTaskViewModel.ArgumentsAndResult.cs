/*
 * Carries data into and out of the capital work task list page. Prepare copies the arguments into
 * fields, the result holds the tasks picked on confirmation, and the event data reports the start
 * and finish times saved on a capital work.
 */
using System;
using System.Collections.Generic;
using MvvmCross.Navigation;
using MvvmCross.Commands;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross;
using NormeTix.Data.DataServices.JobList;
using MvvmCross.Base;
using MvvmCross.Plugin.Messenger;

namespace NormeTix.ViewModels
{
    // arguments passed to the capital work task page
    public class CapitalWorkTaskViewModelArguments
    {
        /// <summary>
        /// A null ID becomes zero in Prepare, so tasks then come from the filter if one is given.
        /// </summary>
        public int? CapitalWorkID { get; set; }
        public CapitalWorkWithWkb CapitalWork { get; set; }
        public CapitalWorkType CapitalWorkType { get; set; }
        public JobAndCapitalWorkFilter CapitalWorkFilter { get; set; }

    }


    // result returned with the selected capital work tasks
    public class CapitalWorkTaskViewModelResult
    {
        public List<CapitalWorkTaskListItemViewModel> SelectedCapitalWorkTasks { get; set; }
    }

    public class CapitalWorkChangedEventArgs
    {
        public Nullable<long> ActualStart { get; set; }
        public Nullable<long> ActualFinish { get; set; }
    }
}
