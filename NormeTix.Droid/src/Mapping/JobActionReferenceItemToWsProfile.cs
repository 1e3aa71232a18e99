/*
 * Maps JobActionReferenceItem to its web-service type. It converts ActualModified through
 * AsUnixTime and exempts ActionID from AutoMapper's source-member validation.
 */
using AutoMapper;
using NormeTix.Models;
using NormeTix.Extensions;
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class JobActionReferenceItemToWsProfile : BaseToWsProfile<Models.JobActionReferenceItem, SynchronisationWS.JobActionReferenceItem>
    {
        protected override IMappingExpression<Models.JobActionReferenceItem, SynchronisationWS.JobActionReferenceItem> Setup()
        {
            // DoNotValidate only affects configuration validation of source members. It keeps
            // ActionID from being reported there, not from being mapped by name.
            return base.Setup()
                .ForMember(destination => destination.ActualModified, options =>
                    options.MapFrom(source => source.ActualModified.AsUnixTime()))
                .ForSourceMember(source => source.ActionID, options => 
                    options.DoNotValidate());
        }
    }
}
