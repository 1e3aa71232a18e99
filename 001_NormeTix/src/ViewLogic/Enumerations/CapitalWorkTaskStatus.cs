namespace NormeTix.ViewLogic.Enumerations
{
    /// <summary>
    /// The state a capital work task is shown in.
    /// </summary>
    public enum CapitalWorkTaskStatus
    {
        NotStarted,
        InProgress,
        OnHold,
        Complete
    }
}
