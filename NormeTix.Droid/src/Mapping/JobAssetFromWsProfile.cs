/*
 * Maps SynchronisationWS.JobAsset to Models.JobAsset using only the base profile's configuration.
 */
using AutoMapper;

namespace NormeTix.Droid.Mapping
{
    public class JobAssetFromWsProfile : BaseFromWsProfile<SynchronisationWS.JobAsset, Models.JobAsset>
    {

    }
}
