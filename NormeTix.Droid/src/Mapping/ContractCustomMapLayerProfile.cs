/*
 * Maps the SynchronisationWS ContractCustomMapLayer onto Models.ContractCustomMapLayer through the
 * same base as the FromWs profiles, inherited rules only.
 */
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class ContractCustomMapLayerProfile : BaseFromWsProfile<ContractCustomMapLayer, Models.ContractCustomMapLayer>
    {
        public ContractCustomMapLayerProfile()
        {
        }
    }
}
