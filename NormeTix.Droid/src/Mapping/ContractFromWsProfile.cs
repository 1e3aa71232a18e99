/*
 * Maps the SynchronisationWS Contract onto Models.Contract with inherited rules only.
 */
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class ContractFromWsProfile : BaseFromWsProfile<Contract, Models.Contract>
    {
        public ContractFromWsProfile()
        {
        }
    }
}
