namespace NormeTix.ViewModels
{
    /// <summary>
    /// What the job search looks for.
    /// </summary>
    public enum JobSearchMode
    {
        JobsAndCapitalWorks,
        JobsOnly,
        CapitalWorksOnly,
        CapitalWorkTasksOnly
    }
}
