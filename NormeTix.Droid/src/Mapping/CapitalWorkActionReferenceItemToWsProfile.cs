/*
 * Maps CapitalWorkActionReferenceItem to its SynchronisationWS form, adding one converted date and
 * one source-member exemption to the base mapping.
 */
using NormeTix.Extensions;
using AutoMapper;
using NormeTix.Models;

namespace NormeTix.Droid.Mapping
{
    public class CapitalWorkActionReferenceItemToWsProfile : BaseToWsProfile<CapitalWorkActionReferenceItem, NormeTix.Droid.SynchronisationWS.CapitalWorkActionReferenceItem>
    {
        protected override IMappingExpression<CapitalWorkActionReferenceItem, NormeTix.Droid.SynchronisationWS.CapitalWorkActionReferenceItem> Setup()
        {
            return base.Setup()
                .ForMember(destination => destination.ActualModified, options =>
                {
                    // ActualModified goes through AsUnixTime instead of a direct copy. The chained
                    // ForSourceMember call then exempts ActionID from source-member validation.
                    options.MapFrom(source => source.ActualModified.AsUnixTime());
                })
                .ForSourceMember(source => source.ActionID, options => options.DoNotValidate());
        }
    }
}
