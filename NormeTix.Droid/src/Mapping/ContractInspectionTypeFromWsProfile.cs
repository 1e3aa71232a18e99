/*
 * Maps the SynchronisationWS ContractInspectionType onto Models.ContractInspectionType, adding no
 * member rules beyond the inherited ones.
 */
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class ContractInspectionTypeFromWsProfile : BaseFromWsProfile<ContractInspectionType, Models.ContractInspectionType>
    {
        public ContractInspectionTypeFromWsProfile()
        {
        }
    }
}
