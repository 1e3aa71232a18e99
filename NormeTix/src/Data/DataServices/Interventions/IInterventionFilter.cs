/*
 * Declares criteria for selecting interventions: specification, activity category and activity
 * IDs, code and keyword lists, per-road-class response and hazard conditions, and explicit
 * intervention IDs. Distinct, Joins and Where return strings.
 */
using System.Collections.Generic;

namespace NormeTix.Data.DataServices.Interventions
{
    public interface IInterventionFilter
    {
        int? SpecificationId { get; set; }
        int? ActivityCategoryId { get; set; }
        int? ActivityId { get; set; }
        List<string> Codes { get; set; }
        List<string> Keywords { get; set; }
        /// <summary>
        /// These three nullable ints, together with DisallowHazardForRoadClass, each take a road
        /// class value.
        /// </summary>
        int? RoutineMustHaveResponseForRoadClass { get; set; }
        int? ProvisionalMustHaveResponseForRoadClass { get; set; }
        int? ProgrammedMustHaveResponseForRoadClass { get; set; }
        int? DisallowHazardForRoadClass { get; set; }
        List<int> InterventionIds { get; set; }

        string Distinct();
        /// <summary>
        /// joinToActivity defaults to false, so Joins() behaves the same as Joins(false).
        /// </summary>
        string Joins(bool joinToActivity = false);
        string Where();
    }
}
