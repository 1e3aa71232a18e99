/*
 * Maps the SynchronisationWS Flag onto Models.Flag with inherited rules only.
 */
using NormeTix.Droid.SynchronisationWS;
namespace NormeTix.Droid.Mapping
{
    public class FlagFromWsProfile : BaseFromWsProfile<Flag, Models.Flag>
    {
        public FlagFromWsProfile()
        {   
        }
    }
}
