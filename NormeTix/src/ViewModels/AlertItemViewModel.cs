/*
 * Turns one NotificationJobInspection record into a bindable alert row. FromNotification first
 * fills the shared fields: received-time text, read opacity, IDs and the ETS flag. It then picks a
 * title and colour by matching the record in order. Job notifications go to
 * SetupViewModelAsJobNotification, inspection notifications are split by their Action bit flags
 * and activity type, and anything else falls back to Description. Every settable property except
 * JobUniqueId raises change notification through SetProperty, so a bound view updates when a field
 * changes.
 */
using System;
using System.Drawing;
using NormeTix.Data.DataServices.NotificationJobInspections;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.Settings;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Plugin.Location;
using MvvmCross.Commands;
using System.Linq;
using NormeTix.Extras;

namespace NormeTix.ViewModels
{
    public class AlertItemViewModel : MvxViewModel
    {
        private int _id;
        private string _title;
        /// <summary>
        /// Black is only the initial value; FromNotification sets Blue before its switch, so every
        /// row it builds starts blue.
        /// </summary>
        private Color _titleColour = Colour.Black;
        private string _line0;
        private string _line1;
        private string _dateDescription;
        private string _etsTerm;
        private bool _ets;
        private bool _unread;
        private float _alpha;
        private JobType _jobType;
        private int? _jobId;
        private int? _inspectionId;

        public static AlertItemViewModel FromNotification(NotificationJobInspection notification, string etsTerm, bool showReceivingUser)
        {
            // Builds the start of a sentence that ends in "eceived ... ago". With
            // showReceivingUser false it reads "Received <span> ago". For the current user it
            // reads "You received <span> ago". For anyone else it is the receiver's first and last
            // name followed by "received <span> ago".
            string a = !showReceivingUser
                ? "R"
                : notification.SystemUserID != App.UserID
                    ? notification.SystemUserFirstName + " " + notification.SystemUserLastName + " r"
                    : "You r";

            // Unread rows get full opacity 1.0 and read rows get 0.5. DateCreated must convert to
            // a date: the difference is a nullable TimeSpan, and .Value throws when it has no
            // value.
            var viewModel = new AlertItemViewModel
            {
                DateDescription = a + "eceived " 
                    + TimeUtility.GetTimeSpanString(((long)((DateTime.UtcNow - TimeUtility.DateFromUnixTime(notification.DateCreated)).Value.TotalMilliseconds)), TimeUtility.TimeSpanStringAccuracy.Day, 2) + " ago",

                Alpha = notification.DateRead == null ? 1.0f : 0.5f,
                ID = notification._id,
                TitleColour = Colour.Blue,
                JobId = notification.JobID,
                JobUniqueId = notification.JobUniqueID,
                InspectionId = notification.InspectionID,
                EtsTerm = etsTerm,
                Ets = notification.ETSID != null,
            };

            // Cases are tried top to bottom and the first match wins, so a notification with both
            // JobID and InspectionID set is always handled as a job notification.
            switch (notification)
            {
                case { JobID: not null }:
                    SetupViewModelAsJobNotification(notification, viewModel);
                    break;
                // Assigned without Updated is reported as an assignment to the current user; the
                // Description, when present, overrides the generated text.
                case { InspectionID: not null } when (notification.Action & (int) DatabaseValue.NotificationAction.Assigned) > 0 && (notification.Action & (int) DatabaseValue.NotificationAction.Updated) == 0:
                    viewModel.TitleColour = Colour.Blue;
                    viewModel.Title = notification.Description ?? $"{notification.InspectionTypeName} {notification.InspectionID} has been assigned to you";
                    break;
                // This case also catches inspection notifications whose Action has neither Assigned
                // nor Updated, except those with the form-assigned activity type.
                case { InspectionID: not null } when notification.ActivityType != (int) DatabaseValue.NotificationActivityType.InspectionFormAssigned && (notification.Action & (int) DatabaseValue.NotificationAction.Updated) == 0:
                {
                    // With no Description the title is generated. For example, creator "A B", type
                    // "<type>", ID 42 and ExpertInspection give "A B has created <type> 42, and it
                    // requires an expert inspection."; other activity types get no suffix.
                    if (notification.Description == null)
                    {
                        // A null first name makes the creator "An unknown user" even when a last
                        // name is present.
                        viewModel.Title =  notification.CreatedUserFirstName != null ? notification.CreatedUserFirstName + " " + notification.CreatedUserLastName : "An unknown user";
                        viewModel.Title += " has created" + $" {notification.InspectionTypeName} {notification.InspectionID}";
                        viewModel.TitleColour = Colour.Blue;

                        switch (notification.ActivityType)
                        {
                            case (int) DatabaseValue.NotificationActivityType.BeyondRoutineMaintenance:
                                viewModel.Title += ", and it requires work beyond routine maintenance.";
                                break;
                            case (int) DatabaseValue.NotificationActivityType.ExpertInspection:
                                viewModel.Title += ", and it requires an expert inspection.";
                                break;
                        }
                    }
                    else
                    {
                        viewModel.Title = notification.Description;
                    }
                    break;
                }
                // Any remaining inspection notification with Updated set gets "<type> <id>" plus an
                // optional modifier suffix.
                case { InspectionID: not null } when (notification.Action & (int) DatabaseValue.NotificationAction.Updated) != 0:
                {
                    string modifiedBy = "";
                    // Only the non-null name parts are joined, so a user with just a last name
                    // gives " modified by <last>" with no stray space. With both names null, the
                    // suffix stays empty.
                    if (notification.ModifiedUserFirstName != null || notification.ModifiedUserLastName != null)
                        modifiedBy = " modified by " + string.Join(" ", new[] { notification.ModifiedUserFirstName, notification.ModifiedUserLastName }.Where(s => s != null));
                    viewModel.Title = notification.InspectionTypeName + " " + notification.InspectionID + modifiedBy;
                    break;
                }
                // Reached when neither ID is set, or by an inspection with the form-assigned type
                // and no Updated flag. With no Description, Title stays null.
                default:
                    viewModel.Title = notification.Description ?? viewModel.Title;
                    break;
            }

            // The road and activity names fill the two secondary lines for every kind of
            // notification, after the title has been chosen.
            viewModel.Line0 = notification.RoadName;
            viewModel.Line1 = notification.ActivityName;

            return viewModel;
        }


        public int ID
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public Color TitleColour
        {
            get { return _titleColour; }
            set { SetProperty(ref _titleColour, value); }
        }

        public string Line0
        {
            get { return _line0; }
            set { SetProperty(ref _line0, value); }
        }

        public string Line1
        {
            get { return _line1; }
            set { SetProperty(ref _line1, value); }
        }

        public string DateDescription
        {
            get { return _dateDescription; }
            set { SetProperty(ref _dateDescription, value); }
        }

        /// <summary>
        /// Holds the label text passed in by the caller; Ets says whether the notification has an
        /// ETSID at all.
        /// </summary>
        public string EtsTerm
        {
            get { return _etsTerm; }
            set { SetProperty(ref _etsTerm, value); }
        }
        public bool Ets
        {
            get { return _ets; }
            set { SetProperty(ref _ets, value); }
        }

        /// <summary>
        /// FromNotification never sets this; it shows read state through Alpha instead.
        /// </summary>
        public bool Unread
        {
            get { return _unread; }
            set { SetProperty(ref _unread, value); }
        }

        public float Alpha
        {
            get { return _alpha; }
            set { SetProperty(ref _alpha, value); }
        }

        public JobType JobType
        {
            get { return _jobType; }
            set { SetProperty(ref _jobType, value); }
        }

        public int? JobId
        {
            get { return _jobId; }
            set { SetProperty(ref _jobId, value); }
        }

        /// <summary>
        /// Plain auto-property: unlike the others it raises no change notification, so a bound view
        /// won't see later changes to it.
        /// </summary>
        public string JobUniqueId { get; set; }

        public int? InspectionId
        {
            get { return _inspectionId; }
            set { SetProperty(ref _inspectionId, value); }
        }

        /// <summary>
        /// Sets JobType and Title for a job notification. TitleColour keeps the Blue set by the
        /// caller unless the job is overdue.
        /// </summary>
        private static void SetupViewModelAsJobNotification(NotificationJobInspection notification, AlertItemViewModel viewModel)
        {
            string title;

            // JobType is created only when the activity type is known; otherwise it keeps its
            // default.
            if (notification.JobTypeActivityType != null)
            {
                viewModel.JobType = new JobType
                {
                    Colour = notification.JobTypeColour,
                    ActivityType = (int)notification.JobTypeActivityType
                };
            }
            if (notification.Description == null)
            {
                // A null Action makes this test true, so a null Action is treated as "not
                // updated".
                if ((notification.Action & (int)DatabaseValue.NotificationAction.Updated) == 0)
                {
                    string jobNumber = $"Job {notification.JobID}";
                    // Overdue is checked before the verbs. An Action with both Overdue and Closed
                    // therefore reads "Job 17 is overdue", shown in ColourBad.
                    if (notification.Action != null && (notification.Action & (int)DatabaseValue.NotificationAction.Overdue) > 0)
                    {
                        title = jobNumber + " is overdue";
                        viewModel.TitleColour = Colour.ColourBad;
                    }
                    else
                    {
                        var createdBy = notification.CreatedUserFirstName != null ? notification.CreatedUserFirstName + " " + notification.CreatedUserLastName : "An unknown user";

                        // Verb priority is Closed, then Approved, then Created. For example, an
                        // Action with both Created and Closed gives "has closed", and a null or
                        // unmatched Action gives "has updated".
                        var verb = notification.Action != null && (notification.Action & (int)DatabaseValue.NotificationAction.Closed) > 0 ? "has closed" :
                            notification.Action != null && (notification.Action & (int)DatabaseValue.NotificationAction.Approved) > 0 ? "has approved" :
                            notification.Action != null && (notification.Action & (int)DatabaseValue.NotificationAction.Created) > 0 ? "has created" : "has updated";

                        title = createdBy + " " + verb + " " + jobNumber;
                    }
                }
                else
                {
                    string modifiedBy = "";
                    if (notification.ModifiedUserFirstName != null || notification.ModifiedUserLastName != null)
                        modifiedBy = " modified by " + string.Join(" ", new[] { notification.ModifiedUserFirstName, notification.ModifiedUserLastName }.Where(s => s != null));
                    // Updated jobs ignore the creator: the title is "Job 17 modified by <first>
                    // <last>", or just "Job 17" when both modifier names are null.
                    title = $"Job {notification.JobID}{modifiedBy}";
                }
            }
            else
            {
                // A non-null Description is used unchanged as the title.
                title = notification.Description ?? notification.ActivityName;
            }
            viewModel.Title = title;
        }
    }
}
