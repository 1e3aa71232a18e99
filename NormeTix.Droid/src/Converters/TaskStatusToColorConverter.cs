/*
 * Picks the colour for a capital work task status. Not started and in progress each have their own
 * colour, completed uses the app's green, and any other status is black.
 */
using MvvmCross.Plugin.Color;
using System;
using System.Drawing;
using System.Globalization;
using System.Security.Policy;
using NormeTix.ViewLogic.Enumerations;
namespace NormeTix.Droid.Converters
{
    public class TaskStatusToColorConverter : MvxColorValueConverter<CapitalWorkTaskStatus>
    {
        protected override Color Convert(CapitalWorkTaskStatus value, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case CapitalWorkTaskStatus.NotStarted:
                    return Colour.TaskNotStarted;
                case CapitalWorkTaskStatus.InProgress:
                    return Colour.TaskInProgress;
                case CapitalWorkTaskStatus.Completed:
                    return Colour.NormeTixGreen;
                default:
                    break;
            }

            // Every status without a case reaches this line through the default break.
            return Colour.Black;
        }
    }

}
