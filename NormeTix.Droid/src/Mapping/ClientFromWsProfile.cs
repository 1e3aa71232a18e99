/*
 * Maps the SynchronisationWS Client onto Models.Client with inherited rules only.
 */
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class ClientFromWsProfile : BaseFromWsProfile<Client, Models.Client>
    {
        public ClientFromWsProfile()
        {
        }
    }
}
