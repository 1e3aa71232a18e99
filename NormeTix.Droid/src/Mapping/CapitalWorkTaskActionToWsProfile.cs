/*
 * Maps CapitalWorkTaskAction to its SynchronisationWS form. Setup builds on the base profile's
 * expression and then chains member overrides. Because of this order, the rules here refine the
 * base configuration rather than replacing it.
 */
using NormeTix.Extensions;
using AutoMapper;
using NormeTix.Models;

namespace NormeTix.Droid.Mapping
{
    public class CapitalWorkTaskActionToWsProfile : BaseToWsProfile<CapitalWorkTaskAction, NormeTix.Droid.SynchronisationWS.CapitalWorkTaskAction>
    {
        protected override IMappingExpression<CapitalWorkTaskAction, NormeTix.Droid.SynchronisationWS.CapitalWorkTaskAction> Setup()
        {
            return base.Setup()
                .ForMember(destination => destination.ActualModified, options =>
                {
                    // ActualModified, CustomDate and CapitalWorkTaskDate are each converted with
                    // AsUnixTime rather than copied directly. The final four ForSourceMember calls
                    // exempt TaskID, OwnerID, CreatedDate and ActionJobID from source-member
                    // validation, so a check of source members does not flag them as unmapped.
                    options.MapFrom(source => source.ActualModified.AsUnixTime());
                })
                .ForMember(destination => destination.CustomDate, options =>
                {
                    options.MapFrom(source => source.CustomDate.AsUnixTime());
                })
                .ForMember(destination => destination.CapitalWorkTaskDate, options =>
                {
                    options.MapFrom(source => source.CapitalWorkTaskDate.AsUnixTime());
                })
                .ForSourceMember(source => source.TaskID, options => options.DoNotValidate())
                .ForSourceMember(source => source.OwnerID, options => options.DoNotValidate())
                .ForSourceMember(source => source.CreatedDate, options => options.DoNotValidate())
                .ForSourceMember(source => source.ActionJobID, options => options.DoNotValidate());
        }
    }
}
