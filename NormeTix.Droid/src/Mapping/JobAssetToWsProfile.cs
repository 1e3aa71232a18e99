/*
 * Maps JobAsset to its web-service type with the base profile's configuration alone.
 */
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Models;


namespace NormeTix.Droid.Mapping
{
    public class JobAssetToWsProfile : BaseToWsProfile<Models.JobAsset, SynchronisationWS.JobAsset>
    {
    }
}
