/*
 * Maps the service's Terminology onto the local model, adding nothing to the base profile.
 */
namespace NormeTix.Droid.Mapping
{
    public class TerminologyFromWsProfile : BaseFromWsProfile<SynchronisationWS.Terminology, Models.Terminology>
    {
    }
}
