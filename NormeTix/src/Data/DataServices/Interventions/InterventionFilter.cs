/*
 * Turns a set of optional criteria into three pieces of SQL text for a query over Intervention
 * rows: Distinct gives the select modifier, Joins the join clauses and Where a chain of " and ..."
 * conditions. The three must be used together. Where refers to tables such as Response, Activity,
 * ActivityCategory and InterventionChild that only Joins brings in, and Distinct answers the rows
 * that the Response join can repeat. Properties left null or empty add nothing.
 */
namespace NormeTix.Data.DataServices.Interventions
{
    using NormeTix.Extensions;
    using System.Collections.Generic;

    public class InterventionFilter : IInterventionFilter
    {
        public List<string> Codes { get; set; }
        public List<string> Keywords { get; set; }
        public int? ActivityId { get; set; }
        public int? ActivityCategoryId { get; set; }
        public int? SpecificationId { get; set; }

        /// <summary>
        /// Filter which interventions cannot have hazard responses for the given road class
        /// (e.g. if no codes must have a response, don't allow hazards)
        /// </summary>
        public int? DisallowHazardForRoadClass { get; set; }

        /// <summary>
        /// Filter which interventions must have responses (codes can have responses by default)
        /// (www, only applies if routines are enabled)
        /// </summary>
        public int? RoutineMustHaveResponseForRoadClass { get; set; }

        /// <summary>
        /// Filter which interventions must have responses (codes can have responses by default)
        /// (www, only applies if provisionals are enabled)
        /// </summary>
        public int? ProvisionalMustHaveResponseForRoadClass { get; set; }

        /// <summary>
        /// Filter which interventions must have responses (codes can have responses by default)
        /// (www, only applies if programs are enabled)
        /// </summary>
        public int? ProgrammedMustHaveResponseForRoadClass { get; set; }

        public List<int> InterventionIds { get; set; }
        public int? ParentInterventionId { get; set; }
        public bool? IncludeOnlyForChildJobs { get; set; }
        public bool? IncludeNotForChildJobs { get; set; }
        public int? ExcludeWhereNoPriorityForRoadClass { get; set; }

        /// <summary>
        /// if the filter needs to get distinct values
        /// </summary>
        /// <returns>if the filter needs to get distinct values</returns>
        public string Distinct()
        {
            bool needsDistinct = false;
            if (!needsDistinct)
            {
                // These five properties are exactly the ones for which Joins adds the Response
                // left join. That join can repeat an Intervention row once per matching Response
                // row, and distinct collapses the repeats.
                if (this.RoutineMustHaveResponseForRoadClass != null ||
                    this.ProvisionalMustHaveResponseForRoadClass != null ||
                    this.ProgrammedMustHaveResponseForRoadClass != null ||
                    this.DisallowHazardForRoadClass != null ||
                    this.ExcludeWhereNoPriorityForRoadClass != null)
                {
                    needsDistinct = true;
                }
            }
            if (!needsDistinct)
            {
                return "";
            }
            return "distinct";
        }

        public string Joins(bool joinToActivity = false)
        {
            string join = "";

            if (this.RoutineMustHaveResponseForRoadClass != null ||
                this.ProvisionalMustHaveResponseForRoadClass != null ||
                this.ProgrammedMustHaveResponseForRoadClass != null ||
                this.DisallowHazardForRoadClass != null ||
                this.ExcludeWhereNoPriorityForRoadClass != null)
            {
                // Only one Response join is made. When several road-class properties are set, the
                // first non-null one in this order supplies the road class: with Provisional = 3
                // and DisallowHazard = 5, the join uses RoadClass=3. The trailing 0 is never
                // reached, since the enclosing condition guarantees that one of them is non-null.
                var roadClass = this.RoutineMustHaveResponseForRoadClass ??
                                this.ProvisionalMustHaveResponseForRoadClass ??
                                this.ProgrammedMustHaveResponseForRoadClass ??
                                this.ExcludeWhereNoPriorityForRoadClass ??
                                this.DisallowHazardForRoadClass ?? 0;

                // A left join keeps interventions that have no response for the road class, with
                // null Response columns. The Where conditions below test those columns.
                join += string.Format(
                    " left outer join Response on Response.InterventionID=Intervention._id and Response.Status={0} and Response.RoadClass={1}",
                    (int)DatabaseValue.Status.Active,
                    roadClass);
            }

            // Activity must be joined before ActivityCategory, whose join condition refers to it.
            // Setting only SpecificationId therefore brings in both tables.
            if (joinToActivity ||
                this.ActivityCategoryId != null ||
                this.SpecificationId != null)
            {
                join += string.Format(
                    " inner join Activity on Intervention.ActivityID = Activity._id and Activity.Status={0}",
                    (int)DatabaseValue.Status.Active);
            }

            if (this.SpecificationId != null)
            {
                join += string.Format(
                    " inner join ActivityCategory on Activity.ActivityCategoryID = ActivityCategory._id and ActivityCategory.Status={0}",
                    (int)DatabaseValue.Status.Active);
            }

            // Supplies the InterventionChild table that the ParentInterventionId condition in
            // Where filters on.
            if (this.ParentInterventionId != null)
            {
                join += string.Format(
                    " inner join InterventionChild on InterventionChild.ChildInterventionID = Intervention._id and InterventionChild.Status={0}",
                    (int)DatabaseValue.Status.Active);
            }

            return join;
        }

        public string Where()
        {
            // Every fragment begins with " and", so the caller must place this text after a where
            // clause that already has a condition.
            string where = "";

            // Interventions of other activity types pass untouched. Routine ones pass only if the
            // left join found a Response, that is, when Response._id is not null.
            if (this.RoutineMustHaveResponseForRoadClass != null)
            {
                where += string.Format(
                    " and (Intervention.ActivityType != {0} or Response._id is not null)",
                    (int)DatabaseValue.ActivityType.Routine);
            }

            if (this.ProvisionalMustHaveResponseForRoadClass != null)
            {
                where += string.Format(
                    " and (Intervention.ActivityType != {0} or Response._id is not null)",
                    (int)DatabaseValue.ActivityType.Provisional);
            }

            if (this.ProgrammedMustHaveResponseForRoadClass != null)
            {
                where += string.Format(
                    " and (Intervention.ActivityType != {0} or Response._id is not null)",
                    (int)DatabaseValue.ActivityType.Programmed);
            }

            if (this.ActivityId != null)
            {
                where += string.Format(" and Intervention.ActivityID={0}", this.ActivityId);
            }

            if (this.ActivityCategoryId != null)
            {
                where += string.Format(" and Activity.ActivityCategoryID={0}", this.ActivityCategoryId);
            }

            if (this.SpecificationId != null)
            {
                where += string.Format(" and ActivityCategory.SpecificationID={0}", this.SpecificationId);
            }

            // Keeps rows whose matched Response has no hazard response. Interventions with no
            // Response at all also pass, since HazardResponseID is then null as well.
            if (this.DisallowHazardForRoadClass != null)
            {
                where += string.Format(" and Response.HazardResponseID is null and (Response._id is null or Response.RoadClass={0})", this.DisallowHazardForRoadClass);
            }

            // Each code is passed through ForSql and wrapped in single quotes to form a string
            // list.
            if (!this.Codes.IsNullOrEmpty())
            {
                where += " and Intervention.Code in ("
                    + string.Join(",", this.Codes.ConvertAll(c => "'" + c.ForSql() + "'"))
                    + ")";
            }

            // Keywords are OR-ed, so a row passes when any one keyword appears in
            // Intervention.Keywords with a comma on both sides. The keyword "pot" matches ",pot,"
            // but not ",pothole,".
            if (!this.Keywords.IsNullOrEmpty())
            {
                where += " and ("
                      + string.Join(" or ", this.Keywords.ConvertAll(
                            keyword => "Intervention.Keywords like '%," + keyword.ForSql() + ",%'"))
                      + ")";
            }

            if (!this.InterventionIds.IsNullOrEmpty())
            {
                where += " and Intervention._id in (" + string.Join(",", this.InterventionIds) + ")";
            }

            if (this.ParentInterventionId != null)
            {
                where += string.Format(" and InterventionChild.ParentInterventionID = {0}", this.ParentInterventionId);
            }

            // True allows a null usage, All or OnlyForChildJobs. False allows anything except
            // OnlyForChildJobs, null included.
            if (this.IncludeOnlyForChildJobs != null)
            {
                if ((bool)this.IncludeOnlyForChildJobs)
                {
                    where += string.Format(
                    " and (Intervention.Usage is null or Intervention.Usage in ({0}, {1}))",
                    (int)DatabaseValue.InterventionUsage.All,
                    (int)DatabaseValue.InterventionUsage.OnlyForChildJobs);
                }
                else
                {
                    where += string.Format(
                    " and (Intervention.Usage is null or Intervention.Usage <> {0})",
                    (int)DatabaseValue.InterventionUsage.OnlyForChildJobs);
                }
            }

            // Mirrors the block above for NotForChildJobs. When both flags are set, both
            // conditions apply together.
            if (this.IncludeNotForChildJobs != null)
            {
                if ((bool)this.IncludeNotForChildJobs)
                {
                    where += string.Format(
                    " and (Intervention.Usage is null or Intervention.Usage in ({0}, {1}))",
                    (int)DatabaseValue.InterventionUsage.All,
                    (int)DatabaseValue.InterventionUsage.NotForChildJobs);
                }
                else
                {
                    where += string.Format(
                    " and (Intervention.Usage is null or Intervention.Usage <> {0})",
                    (int)DatabaseValue.InterventionUsage.NotForChildJobs);
                }
            }

            // Because Response is left-joined, this also drops interventions with no Response for
            // the road class, not only those whose Response lacks a priority.
            if (this.ExcludeWhereNoPriorityForRoadClass != null)
            {
                where += " and Response.Priority is not null";
            }

            return where;
        }
    }
}
