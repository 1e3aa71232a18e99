/*
 * Maps the SynchronisationWS Council onto Models.Council with inherited rules only.
 */
using NormeTix.Droid.SynchronisationWS;
namespace NormeTix.Droid.Mapping
{
    public class CouncilFromWsProfile : BaseFromWsProfile<Council, Models.Council>
    {
        public CouncilFromWsProfile()
        {
        }
    }
}
