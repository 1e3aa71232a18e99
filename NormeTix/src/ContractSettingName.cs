/*
 * Holds setting keys as compile-time string constants, so callers use one named constant instead
 * of repeating literal text. Because these are const, each value is copied into every assembly
 * that references it at compile time, so a changed value only takes effect where that code is
 * rebuilt.
 */
namespace NormeTix
{
    public static class ContractSettingName
    {
        public const string ContractOwner = "ContractOwner";
        public const string ShowDefect = "ShowDefect";
        public const string ShowETS = "ShowETS";
        public const string ShowHazard = "ShowHazard";
        public const string ShowPriority = "ShowPriority";
        public const string ShowProgrammed = "ShowProgrammed";
        public const string ShowProvisional = "ShowProvisional";
        /// <summary>
        /// The stored value is not always the constant's name; here it is
        /// "DueDateReassignmentMode", so search for the value text, not the constant name, when
        /// matching stored data.
        /// </summary>
        public const string DueDateReassigmentMode = "DueDateReassignmentMode";
        public const string ProvisionalMustHaveResponse = "ProvisionalMustHaveResponse";
        public const string ProgrammedMustHaveResponse = "ProgrammedMustHaveResponse";
        /// <summary>
        /// Values can be shortened forms of the name, as "ContractRefPrecedence" here and
        /// "ContractRefPrecedenceForInspections" below.
        /// </summary>
        public const string ContractReferencePrecedence = "ContractRefPrecedence";
        public const string ContractReferencePrecedenceInspections = "ContractRefPrecedenceForInspections";
        /// <summary>
        /// The value mentions only intervention changes, although the constant name also mentions
        /// priority.
        /// </summary>
        public const string ResetDueDateWhenInterventionOrPriorityChanges = "ResetDueDateWhenInterventionChanges";
        public const string ExcludeZeroQuantityResource = "ExcludeZeroQuantityResource";
        public const string PreferredPointType = "Preferred_PointType";
        public const string CompleteJobFromCapitalWorkTask = "CompleteJobFromCapitalWorkTask";
        public const string RequiredPhotoCountMandatory = "RequiredPhotoCountMandatory";

        public const string MadeSafeRequiresChildJob = "MadeSafeRequiresChildJob";
        public const string MadeSafeDueDateAddDays = "MadeSafeDueDateAddDays";
        public const string MadeSafeChildDueDateSameAsParent = "MadeSafeChildDueDateSameAsParent";
        
        /// <summary>
        /// This value contains spaces, unlike the other keys.
        /// </summary>
        public const string CoPilotKeywordDetectionMode = "Co Pilot Keyword Detection Mode";
        public const string ShowInterventionsWithPrioritiesOnly = "ShowInterventionsWithPrioritiesOnly";
    }
}
