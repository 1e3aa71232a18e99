namespace NormeTix.ViewModels
{
    /// <summary>
    /// What the job search screen looks for.
    /// </summary>
    public enum JobSearchMode
    {
        JobsAndCapitalWorks,
        JobsOnly,
        CapitalWorksOnly,
        CapitalWorkTasksOnly
    }
}
