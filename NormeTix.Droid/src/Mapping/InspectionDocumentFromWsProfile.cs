/*
 * Maps the SynchronisationWS InspectionDocument onto Models.InspectionDocument, adding no member
 * rules beyond the inherited ones.
 */
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class InspectionDocumentFromWsProfile : BaseFromWsProfile<InspectionDocument, Models.InspectionDocument>
    {
        public InspectionDocumentFromWsProfile()
        {
        }
    }
}
