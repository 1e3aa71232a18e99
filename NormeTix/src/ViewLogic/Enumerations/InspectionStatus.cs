namespace NormeTix.ViewLogic.Enumerations
{
    /// <summary>
    /// The status an inspection shows on screen; GetUIStatus maps the stored DatabaseValue.InspectionStatus to it.
    /// Where a stored status matches, the value is the stored one (Running is Started), because callers compare
    /// these values with the stored status column.
    /// </summary>
    public enum InspectionStatus
    {
        NewInspection = 0,
        Running = 1,
        Paused = 2,
        Completed = 5,
        Planned = 6,
        Unknown = -1
    }
}
