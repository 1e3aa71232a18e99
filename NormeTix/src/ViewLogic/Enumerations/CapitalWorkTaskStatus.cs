namespace NormeTix.ViewLogic.Enumerations
{
    /// <summary>
    /// Where a capital work task stands, as shown in lists and badges.
    /// </summary>
    public enum CapitalWorkTaskStatus
    {
        NotStarted,
        InProgress,
        OnHold,
        Complete,
        Completed = Complete
    }
}
