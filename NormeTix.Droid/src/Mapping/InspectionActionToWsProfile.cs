/*
 * Configures two AutoMapper profiles that turn InspectionAction and InspectionActionReferenceItem
 * models into their SynchronisationWS counterparts. Each starts from the expression that
 * BaseToWsProfile's Setup builds and then overrides date members, so those are sent as the value
 * AsUnixTime returns.
 */
using AutoMapper;
using NormeTix.Models;
using NormeTix.Extensions;
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class InspectionActionToWsProfile : BaseToWsProfile<Models.InspectionAction, SynchronisationWS.InspectionAction>
    {
        /// <summary>
        /// The three date members take their AsUnixTime values; any member not named here keeps
        /// whatever rule base.Setup() gave it.
        /// </summary>
        protected override IMappingExpression<Models.InspectionAction, SynchronisationWS.InspectionAction> Setup()
        {
            return base.Setup()
            .ForMember(destination => destination.ActualModified, options => 
                options.MapFrom(source => source.ActualModified.AsUnixTime()))
            .ForMember(destination => destination.CustomDate, options => 
                options.MapFrom(source => source.CustomDate.AsUnixTime()))
            .ForMember(destination => destination.InspectionDate, options => 
                options.MapFrom(source => source.InspectionDate.AsUnixTime()));
        }
    }
    public class InspectionActionReferenceItemToWsProfile : BaseToWsProfile<Models.InspectionActionReferenceItem, SynchronisationWS.InspectionActionReferenceItem>
    {
        /// <summary>
        /// Only ActualModified is converted here; the rest of the map comes from the base.
        /// </summary>
        protected override IMappingExpression<Models.InspectionActionReferenceItem, SynchronisationWS.InspectionActionReferenceItem> Setup()
        {
            return base.Setup()
            .ForMember(destination => destination.ActualModified, options => 
                options.MapFrom(source => source.ActualModified.AsUnixTime()));
        }
    }
}
