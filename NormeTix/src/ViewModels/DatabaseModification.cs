namespace NormeTix.ViewModels
{
    /// <summary>
    /// What the database modification screen does to the local database.
    /// </summary>
    public enum DatabaseModification
    {
        Patch,
        Rebuild
    }
}
