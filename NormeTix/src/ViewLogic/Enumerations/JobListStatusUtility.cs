/*
 * Translates a job list item status into the label and the colour used to show it, through two
 * separate switch lookups over the same enum values. The two methods share no state and can be
 * called in any order. A status that matches no case gets the method's starting value back: the
 * initial text in GetStatusName, or Colour.NormeTixGreen in GetStatusColour.
 */
using System;
using System.Drawing;

namespace NormeTix.ViewLogic.Enumerations
{
    public static class JobListStatusUtility
    {
        /// <summary>
        /// Returns an upper-case label in which multi-word statuses gain spaces or a hyphen, for
        /// example LIST_ITEM_STATUS_NOACTIONREQUIRED gives "NO ACTION REQUIRED" and
        /// LIST_ITEM_STATUS_PREAPPROVED gives "PRE-APPROVED".
        /// </summary>
        public static String GetStatusName(JobListItemStatus jobStatus)
        {
            // Any enum value with no case below, such as an integer cast to the enum, returns this
            // starting value unchanged.
            String retStat = "";

            switch (jobStatus)
            {
                case JobListItemStatus.LIST_ITEM_STATUS_OPEN:
                    retStat = "OPEN";
                    break;
                case JobListItemStatus.LIST_ITEM_STATUS_SCHEDULED:
                    retStat = "SCHEDULED";
                    break;
                case JobListItemStatus.LIST_ITEM_STATUS_COMPLETED:
                    retStat = "COMPLETED";
                    break;
                case JobListItemStatus.LIST_ITEM_STATUS_NOACTIONREQUIRED:
                    retStat = "NO ACTION REQUIRED";
                    break;
                case JobListItemStatus.LIST_ITEM_STATUS_SUBMITTED:
                    retStat = "SUBMITTED";
                    break;
                case JobListItemStatus.LIST_ITEM_STATUS_APPROVED:
                    retStat = "APPROVED";
                    break;
                case JobListItemStatus.LIST_ITEM_STATUS_PREAPPROVED:
                    retStat = "PRE-APPROVED";
                    break;
                case JobListItemStatus.LIST_ITEM_STATUS_FUTURE:
                    retStat = "FUTURE";
                    break;
                case JobListItemStatus.LIST_ITEM_STATUS_UNKNOWN:
                    retStat = "UNKNOWN";
                    break;
                case JobListItemStatus.LIST_ITEM_STATUS_INPROGRESS:
                    retStat = "IN PROGRESS";
                    break;
            }

            return retStat;
        }

        /// <summary>
        /// Several statuses share a colour: OPEN and SCHEDULED use ColourNotStarted, while
        /// COMPLETED, NOACTIONREQUIRED and APPROVED use ColourGood. SUBMITTED, PREAPPROVED and
        /// FUTURE use ColourPurple, and INPROGRESS uses TaskInProgress.
        /// </summary>
        public static System.Drawing.Color GetStatusColour(JobListItemStatus jobStatus)
        {
            // Returned for any value that matches no case, so such a status is shown the same as
            // UNKNOWN.
            var retColour = Colour.NormeTixGreen;

            switch (jobStatus)
            {
                case JobListItemStatus.LIST_ITEM_STATUS_OPEN:
                    retColour = Colour.ColourNotStarted;
                    break;
                case JobListItemStatus.LIST_ITEM_STATUS_SCHEDULED:
                    retColour = Colour.ColourNotStarted;
                    break;
                case JobListItemStatus.LIST_ITEM_STATUS_COMPLETED:
                    retColour = Colour.ColourGood;
                    break;
                case JobListItemStatus.LIST_ITEM_STATUS_NOACTIONREQUIRED:
                    retColour = Colour.ColourGood;
                    break;
                case JobListItemStatus.LIST_ITEM_STATUS_SUBMITTED:
                    retColour = Colour.ColourPurple;
                    break;
                case JobListItemStatus.LIST_ITEM_STATUS_APPROVED:
                    retColour = Colour.ColourGood;
                    break;
                case JobListItemStatus.LIST_ITEM_STATUS_PREAPPROVED:
                    retColour = Colour.ColourPurple;
                    break;
                case JobListItemStatus.LIST_ITEM_STATUS_FUTURE:
                    retColour = Colour.ColourPurple;
                    break;
                // Assigns the same colour as the starting value, so UNKNOWN and unmatched statuses
                // look alike.
                case JobListItemStatus.LIST_ITEM_STATUS_UNKNOWN:
                    retColour = Colour.NormeTixGreen;
                    break;
                case JobListItemStatus.LIST_ITEM_STATUS_INPROGRESS:
                    retColour = Colour.TaskInProgress;
                    break;
            }
            return retColour;
        }
    }
}
