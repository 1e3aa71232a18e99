namespace NormeTix.ViewLogic.Enumerations
{
    /// <summary>
    /// The status an inspection screen shows.
    /// </summary>
    public enum InspectionStatus
    {
        Unknown,
        NewInspection,
        Planned,
        Running,
        Paused,
        Completed
    }
}
