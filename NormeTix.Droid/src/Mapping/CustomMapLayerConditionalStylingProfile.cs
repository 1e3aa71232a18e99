/*
 * Maps the SynchronisationWS CustomMapLayerConditionalStyling onto
 * Models.CustomMapLayerConditionalStyling, adding no member rules beyond the inherited ones.
 */
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class CustomMapLayerConditionalStylingProfile : BaseFromWsProfile<CustomMapLayerConditionalStyling, Models.CustomMapLayerConditionalStyling>
    {
        public CustomMapLayerConditionalStylingProfile()
        {
        }
    }
}
