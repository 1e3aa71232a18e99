/*
 * Maps the SynchronisationWS ContractDocument onto Models.ContractDocument, adding no member rules
 * beyond the inherited ones.
 */
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class ContractDocumentFromWsProfile : BaseFromWsProfile<ContractDocument, Models.ContractDocument>
    {
        public ContractDocumentFromWsProfile()
        {
        }
    }
}
