/*
 * Maps Document to its SynchronisationWS form, extending the base mapping so that CreatedDate is
 * converted.
 */
using NormeTix.Extensions;
using AutoMapper;
using NormeTix.Models;

namespace NormeTix.Droid.Mapping
{
    public class DocumentToWsProfile : BaseToWsProfile<Document, NormeTix.Droid.SynchronisationWS.Document>
    {
        protected override IMappingExpression<Document, NormeTix.Droid.SynchronisationWS.Document> Setup()
        {
            return base.Setup()
                .ForMember(destination => destination.CreatedDate, options =>
                {
                    // CreatedDate passes through AsUnixTime instead of being copied as-is.
                    options.MapFrom(source => source.CreatedDate.AsUnixTime());
                });
        }
    }
}
