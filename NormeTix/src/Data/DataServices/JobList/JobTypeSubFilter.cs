/*
 * Holds one job-type entry of the job list filter: its activity type, displayed job type, covered
 * job type IDs, colour, name and sort order, plus six nullable status toggles. ClearValues resets
 * the toggles, and Copy returns a memberwise copy via the IDeepClonable methods.
 */
using System.Collections.Generic;
using NormeTix.Models;

namespace NormeTix.Data.DataServices.JobList {
    public class JobTypeSubFilter : IDeepClonable {
        public DatabaseValue.ActivityType ActivityType { get; set; }
        public int DisplayedJobTypeID { get; set; }
        public List<int> JobTypeIDs { get; set; }
        public string Colour { get; set; }
        public string Name { get; set; }
        public int SortOrder { get; set; }

        public bool? ShowApproved { get; set; }
        public bool? ShowSubmitted { get; set; }
        public bool? ShowFuture { get; set; }
        public bool? ShowOpen { get; set; }
        public bool? ShowCompleted { get; set; }
        public bool? ShowNoAction { get; set; }

        /// <summary>
        /// Returns Name, so the entry shows its name wherever it is rendered as text.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Sets each toggle to false, not null.
        /// </summary>
        public void ClearValues() {
            ShowApproved = false;
            ShowSubmitted = false;
            ShowFuture = false;
            ShowOpen = false;
            ShowCompleted = false;
            ShowNoAction = false;
        }

        /// <summary>
        /// DeepClone always yields a MemberwiseClone of this type, so the cast succeeds.
        /// </summary>
        public JobTypeSubFilter Copy() {
            return DeepClone() as JobTypeSubFilter;
        }

        public IDeepClonable ShallowClone() {
            return MemberwiseClone() as JobTypeSubFilter;
        }

        public IDeepClonable DeepClone() {
            return ShallowClone();
        }
    }
}
