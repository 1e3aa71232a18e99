namespace NormeTix.ViewModels
{
    /// <summary>
    /// Which notifications the alerts list shows; stored as the AlertFilter setting, whose default
    /// of 0 shows them all.
    /// </summary>
    public enum NotificationFilter
    {
        AllNotifications = 0,
        MyNotifications = 1,
        UnreadNotifications = 2,
        RoleNotifications = 3
    }
}
