/*
 * Four job PDF variants, numbered 0 to 3, by added content.
 */
namespace NormeTix.LocalModels
{
    public enum JobPDFType
    {
        Standard = 0,
        StandardCustomFields = 1,
        StandardResourceUsage = 2,
        StandardCustomFieldsResourceUsage = 3
    }
}
