/*
 * Maps CapitalWorkTaskActionReferenceItem to its SynchronisationWS form, adding one converted date
 * and one source-member exemption to the base mapping.
 */
using NormeTix.Extensions;
using AutoMapper;
using NormeTix.Models;

namespace NormeTix.Droid.Mapping
{
    public class CapitalWorkTaskActionReferenceItemToWsProfile : BaseToWsProfile<CapitalWorkTaskActionReferenceItem, NormeTix.Droid.SynchronisationWS.CapitalWorkTaskActionReferenceItem>
    {
        protected override IMappingExpression<CapitalWorkTaskActionReferenceItem, NormeTix.Droid.SynchronisationWS.CapitalWorkTaskActionReferenceItem> Setup()
        {
            return base.Setup()
                .ForMember(destination => destination.ActualModified, options =>
                {
                    // ActualModified passes through AsUnixTime instead of being copied directly.
                    // The following ForSourceMember call keeps ActionID out of source-member
                    // validation.
                    options.MapFrom(source => source.ActualModified.AsUnixTime());
                })
                .ForSourceMember(source => source.ActionID, options => options.DoNotValidate());
        }
    }
}
