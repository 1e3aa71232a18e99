/*
 * Maps InspectionGroup to its SynchronisationWS type, using only what BaseToWsProfile configures.
 */
using NormeTix.Models;
using NormeTix.Droid.SynchronisationWS;


namespace NormeTix.Droid.Mapping
{
    public class InspectionGroupToWsProfile : BaseToWsProfile<Models.InspectionGroup, SynchronisationWS.InspectionGroup>
    {
    }
}
