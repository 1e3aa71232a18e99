namespace NormeTix.Settings
{
    /// <summary>
    /// Which job date the saved date filter applies to.
    /// </summary>
    public enum JobDateField
    {
        Open = 0,
        Due = 1,
        Completed = 2
    }
}
