/*
 * Maps the SynchronisationWS Document onto Models.Document by extending the base map so that
 * CreatedDate is converted with the ToLong extension.
 */
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;
using System.Linq.Expressions;

namespace NormeTix.Droid.Mapping
{
    public class DocumentFromWsProfile : BaseFromWsProfile<Document, Models.Document>
    {
        protected override AutoMapper.IMappingExpression<Document, Models.Document> Setup()
        {
            return base.Setup().ForMember(destination => destination.CreatedDate, options => options.MapFrom(source => source.CreatedDate.ToLong()));
        }
    }
}
