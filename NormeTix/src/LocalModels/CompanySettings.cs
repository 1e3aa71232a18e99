/*
 * Process-wide static settings for date and time formats, currency symbol and default map centre.
 * Each starts from its Constants default and keeps that value until code assigns another.
 */
using MvvmCross.Plugin.Location;

namespace NormeTix.LocalModels
{
    public static class CompanySettings
    {
        public static string DateFormat { get; set; } = Constants.DefaultShortDateFormat;
        public static string TimeFormat { get; set; } = Constants.DefaultTimeFormat;
        public static string CurrencySymbol { get; set; } = Constants.DefaultCurrencySymbol;
        public static MvxCoordinates DefaultCoordinate { get; set; } = new MvxCoordinates
        {
            Latitude = Constants.DefaultMapLatitude,
            Longitude = Constants.DefaultMapLongitude
        };
    }
}
