namespace NormeTix.ViewLogic.Enumerations
{
    /// <summary>
    /// What a job marker on the map stands for.
    /// </summary>
    public enum JobActivityType
    {
        Job,
        Completion,
        Activity,
        ActivityType
    }
}
