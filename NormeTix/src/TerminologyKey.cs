/*
 * Fixed string keys for terms, grouped by the comments inside the class. Each value spells its
 * member's name, except most of the ETS group, whose values add an ETS prefix to the name.
 * Changing a value therefore changes the key that is looked up, while renaming a member does not.
 */
namespace NormeTix
{
    /// <summary>
    /// The fields are static readonly rather than const, so other assemblies read each value at run
    /// time instead of copying it in when they are compiled.
    /// </summary>
    public static class TerminologyKey
    {
        public static readonly string Hazard = "Hazard";
        public static readonly string Programmed = "Programmed";
        public static readonly string Provisional = "Provisional";
        public static readonly string Routine = "Routine";

        // ETS Terms
        public static readonly string ActionOfficer = "ETSActionOfficer";
        /// <summary>
        /// The stored key differs from the member name by an ETS prefix, as it does for every ETS
        /// key here except ETS and ETSID, which match their names.
        /// </summary>
        public static readonly string BARepresentative = "ETSBARepresentative";
        public static readonly string ConcernDescription = "ETSConcernDescription";
        public static readonly string EnquiryType = "ETSEnquiryType";
        public static readonly string ETS = "ETS";
        public static readonly string ETSID = "ETSID";
        public static readonly string LocationComment = "ETSLocationComment";
        public static readonly string RecordedDate = "ETSRecordedDate";

        // Forms
        public static readonly string Form = "Form";
        public static readonly string Surveillance = "Surveillance";
        public static readonly string SurveilInspection = "SurveilInspection"; // Surveillance Inspection
        public static readonly string ViewInspectionSurveillance = "ViewInspectionSurveillance";

        // Job Inspections
        public static readonly string CompanyRate = "CompanyRate";
        public static readonly string Timesheet = "Timesheet";
        public static readonly string Contract = "Contract";
        public static readonly string CostCode = "CostCode";
        public static readonly string Council = "Council";
        public static readonly string Chainage = "Chainage";
        public static readonly string DistancePast = "DistancePast";
        public static readonly string DistancePastShort = "DistancePastShort";
        public static readonly string DistancePastUnit = "DistancePastUnit";
        public static readonly string Forward = "Forward";
        /// <summary>
        /// Forward and Reverse each have a paired abbreviation key, kept as separate entries.
        /// </summary>
        public static readonly string ForwardAbbreviation = "ForwardAbbreviation";
        public static readonly string Reverse = "Reverse";
        public static readonly string ReverseAbbreviation = "ReverseAbbreviation";
        public static readonly string Point = "Point";
        public static readonly string InspectJob = "InspectJob";
        public static readonly string Priority = "Priority";
        /// <summary>
        /// Four priority levels, each with its own key beside the general Priority key.
        /// </summary>
        public static readonly string PriorityLow = "PriorityLow";
        public static readonly string PriorityMedium = "PriorityMedium";
        public static readonly string PriorityHigh = "PriorityHigh";
        public static readonly string PriorityUrgent = "PriorityUrgent";
        public static readonly string ViewJobInspections = "ViewJobInspections";

        // Workflow
        public static readonly string Workflow = "Workflow";
        public static readonly string WorkflowStatus = "WorkflowStatus";
    }
}
