namespace NormeTix.ViewLogic.Enumerations
{
    /// <summary>
    /// The status a job shows in the job list; JobListStatusUtility gives its label and colour.
    /// </summary>
    public enum JobListItemStatus
    {
        LIST_ITEM_STATUS_UNKNOWN,
        LIST_ITEM_STATUS_OPEN,
        LIST_ITEM_STATUS_SCHEDULED,
        LIST_ITEM_STATUS_FUTURE,
        LIST_ITEM_STATUS_INPROGRESS,
        LIST_ITEM_STATUS_SUBMITTED,
        LIST_ITEM_STATUS_PREAPPROVED,
        LIST_ITEM_STATUS_APPROVED,
        LIST_ITEM_STATUS_COMPLETED,
        LIST_ITEM_STATUS_NOACTIONREQUIRED
    }
}
