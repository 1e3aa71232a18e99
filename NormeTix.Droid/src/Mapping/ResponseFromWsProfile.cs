/*
 * Web-service Response to local model, extending the base ID and Modified map with one date
 * conversion.
 */
using System.Linq.Expressions;
using NormeTix.Droid.SynchronisationWS;
using AutoMapper;
using NormeTix.Extensions;
using Response = NormeTix.Models.Response;

namespace NormeTix.Droid.Mapping
{
    public class ResponseFromWsProfile : BaseFromWsProfile<SynchronisationWS.Response, Response>
    {
        protected override IMappingExpression<SynchronisationWS.Response, Response> Setup()
        {
            // ResponseDate goes through ToLong like Modified.
            return base.Setup()
                .ForMember(destination => destination.ResponseDate, options => options.MapFrom(source => source.ResponseDate.ToLong()));
        }
    }
}
