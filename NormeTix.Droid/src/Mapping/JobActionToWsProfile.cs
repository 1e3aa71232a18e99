/*
 * Maps JobAction to the SynchronisationWS JobAction. It converts its three date members through
 * AsUnixTime and marks four source members so that AutoMapper's source validation does not report
 * them.
 */
using AutoMapper;
using NormeTix.Models;
using NormeTix.Extensions;
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
	public class JobActionToWsProfile : BaseToWsProfile<Models.JobAction, SynchronisationWS.JobAction>
    {
		protected override IMappingExpression<Models.JobAction, SynchronisationWS.JobAction> Setup()
		{
			// TaskID, OwnerID, CreatedDate and ActionJobID are only excluded from validation. If
			// the destination has a matching name, AutoMapper still copies them.
			return base.Setup()
			.ForMember(destination => destination.ActualModified, options => 
                options.MapFrom(source => source.ActualModified.AsUnixTime()))
			.ForMember(destination => destination.CustomDate, options => 
                options.MapFrom(source => source.CustomDate.AsUnixTime()))
			.ForMember(destination => destination.JobDate, options => 
                options.MapFrom(source => source.JobDate.AsUnixTime()))
				.ForSourceMember(source => source.TaskID, options => options.DoNotValidate())
				.ForSourceMember(source => source.OwnerID, options => options.DoNotValidate())
				.ForSourceMember(source => source.CreatedDate, options => options.DoNotValidate())
				.ForSourceMember(source => source.ActionJobID, options => options.DoNotValidate());
		}
    }
}
