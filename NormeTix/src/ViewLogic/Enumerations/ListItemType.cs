namespace NormeTix.ViewLogic.Enumerations
{
    /// <summary>
    /// What a row of the jobs list is.
    /// </summary>
    public enum ListItemType
    {
        Job,
        CapitalWork
    }
}
