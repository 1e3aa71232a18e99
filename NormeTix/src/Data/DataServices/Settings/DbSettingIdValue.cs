/*
 * Plain holder pairing an optional setting ID with its string value.
 */
namespace NormeTix.Data.DataServices.Settings
{
    public class DbSettingIdValue : IDbSettingIdValue
    {
        public int? ID { get; set; }
        public string Value { get; set; }
    }
}
