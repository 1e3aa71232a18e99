/*
 * Maps CapitalWorkAction to its SynchronisationWS form. Setup starts from the expression returned
 * by the base profile and chains overrides onto it. The base configuration therefore applies
 * first, and these rules are layered on top of it.
 */
using NormeTix.Extensions;
using AutoMapper;
using NormeTix.Models;

namespace NormeTix.Droid.Mapping
{
    public class CapitalWorkActionToWsProfile : BaseToWsProfile<CapitalWorkAction, NormeTix.Droid.SynchronisationWS.CapitalWorkAction>
    {
        protected override IMappingExpression<CapitalWorkAction, NormeTix.Droid.SynchronisationWS.CapitalWorkAction> Setup()
        {
            return base.Setup()
                .ForMember(destination => destination.ActualModified, options =>
                {
                    // ActualModified, CustomDate and CapitalWorkDate each pass through AsUnixTime
                    // rather than being copied as-is. The four trailing ForSourceMember calls
                    // exempt TaskID, OwnerID, CreatedDate and ActionJobID from source-member
                    // validation, so a check of source members does not report them as unmapped.
                    options.MapFrom(source => source.ActualModified.AsUnixTime());
                })
                .ForMember(destination => destination.CustomDate, options =>
                {
                    options.MapFrom(source => source.CustomDate.AsUnixTime());
                })
                .ForMember(destination => destination.CapitalWorkDate, options =>
                {
                    options.MapFrom(source => source.CapitalWorkDate.AsUnixTime());
                })
                .ForSourceMember(source => source.TaskID, options => options.DoNotValidate())
                .ForSourceMember(source => source.OwnerID, options => options.DoNotValidate())
                .ForSourceMember(source => source.CreatedDate, options => options.DoNotValidate())
                .ForSourceMember(source => source.ActionJobID, options => options.DoNotValidate());
        }
    }
}
