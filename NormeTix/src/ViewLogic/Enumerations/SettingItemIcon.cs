namespace NormeTix.ViewLogic.Enumerations
{
    /// <summary>
    /// The icon shown beside a settings menu entry.
    /// </summary>
    public enum SettingItemIcon
    {
        Account,
        AreasOfOperation,
        AutoPilot,
        ChangePassword,
        Download,
        Flic,
        Help,
        JobDetailManagement,
        ManageMyInformation,
        Menu,
        Notifications,
        SignOut,
        Support,
        Sync
    }
}
