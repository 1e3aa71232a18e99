/*
 * Maps SynchronisationWS.Marker to Models.Marker using only the base profile's configuration.
 */
using AutoMapper;

namespace NormeTix.Droid.Mapping
{
    public class MarkerFromWsProfile : BaseFromWsProfile<SynchronisationWS.Marker, Models.Marker>
    {

    }
}
