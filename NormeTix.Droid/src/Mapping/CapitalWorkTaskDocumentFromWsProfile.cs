/*
 * Maps the SynchronisationWS CapitalWorkTaskDocument onto Models.CapitalWorkTaskDocument, using
 * only the inherited base mapping rules.
 */
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class CapitalWorkTaskDocumentFromWsProfile : BaseFromWsProfile<CapitalWorkTaskDocument, Models.CapitalWorkTaskDocument>
    {
        public CapitalWorkTaskDocumentFromWsProfile()
        {
        }
    }
}
