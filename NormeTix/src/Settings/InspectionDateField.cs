namespace NormeTix.Settings
{
    /// <summary>
    /// Which inspection date the saved date filter applies to.
    /// </summary>
    public enum InspectionDateField
    {
        Open = 0,
        Completed = 1
    }
}
