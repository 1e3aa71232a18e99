/*
 * Maps the SynchronisationWS Classification onto Models.Classification, adding no member rules
 * beyond the inherited ones.
 */
using NormeTix.Droid.SynchronisationWS;
namespace NormeTix.Droid.Mapping
{
    public class ClassificationFromWsProfile : BaseFromWsProfile<Classification, Models.Classification>
    {
        public ClassificationFromWsProfile()
        {
        }
    }
}
