/*
 * Maps the SynchronisationWS ContractAdministrator onto Models.ContractAdministrator, adding no
 * member rules beyond the inherited ones.
 */
using NormeTix.Droid.SynchronisationWS;
namespace NormeTix.Droid.Mapping
{
    public class ContractAdministratorFromWsProfile : BaseFromWsProfile<ContractAdministrator, Models.ContractAdministrator>
    {
        public ContractAdministratorFromWsProfile()
        {
        }
    }
}
