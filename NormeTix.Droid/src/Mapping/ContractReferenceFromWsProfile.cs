/*
 * Maps the SynchronisationWS ContractReference onto Models.ContractReference by extending the base
 * map so that CustomDate is passed through the ToLong extension instead of being copied as is.
 */
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;
using System.Linq.Expressions;

namespace NormeTix.Droid.Mapping
{
    public class ContractReferenceFromWsProfile : BaseFromWsProfile<ContractReference, Models.ContractReference>
    {
        protected override AutoMapper.IMappingExpression<ContractReference, Models.ContractReference> Setup()
        {
            return base.Setup().ForMember(destination => destination.CustomDate, options => options.MapFrom(source => source.CustomDate.ToLong()));
        }
    }
}
