/*
 * Maps the service's AssetGroup onto the local model, adding nothing to the base profile.
 */
namespace NormeTix.Droid.Mapping
{
    public class AssetGroupFromWsProfile : BaseFromWsProfile<SynchronisationWS.AssetGroup, Models.AssetGroup>
    {
    }
}
