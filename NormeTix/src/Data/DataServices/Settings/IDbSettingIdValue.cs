/*
 * Describes a setting entry as a nullable ID paired with a string value.
 */
namespace NormeTix.Data.DataServices.Settings
{
    public interface IDbSettingIdValue
    {
        int? ID { get; set; }
        string Value { get; set; }
    }
}
