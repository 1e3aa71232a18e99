namespace NormeTix.ViewModels
{
    /// <summary>
    /// What the database modification screen does: bring the local database to this version, or
    /// build it again from the server.
    /// </summary>
    public enum DatabaseModification
    {
        Patch,
        Rebuild
    }
}
