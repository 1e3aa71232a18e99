namespace NormeTix.Models.Composite
{
    /// <summary>
    /// Notification extended with the inspection type, inspection and job unique IDs, modifying and
    /// system user names, and job type display fields.
    /// </summary>
    public class NotificationJobInspection : Notification
    {
        public int? InspectionTypeID { get; set; }
        public string InspectionTypeName { get; set; }
        public string InspectionUniqueID { get; set; }
        public string JobUniqueID { get; set; }
        public string ModifiedUserFirstName { get; set; }
        public string ModifiedUserLastName { get; set; }
        public string SystemUserFirstName { get; set; }
        public string SystemUserLastName { get; set; }
        public int? JobTypeActivityType { get; set; }
        public string JobTypeColour { get; set; }
        public string JobTypeName { get; set; }
    }
}
