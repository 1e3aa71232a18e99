using AutoMapper;

namespace NormeTix.Droid.Mapping
{
    /// <summary>
    /// A filter clause sent with a filtered download; its operator, conjunction and nested clauses
    /// are set by PopulateWSFieldValues.
    /// </summary>
    public class FieldValueToWsProfile : Profile
    {
        public FieldValueToWsProfile()
        {
            CreateMap<Models.FieldValue, SynchronisationWS.FieldValue>()
                .ForMember(destination => destination.FilterOperator, options => options.Ignore())
                .ForMember(destination => destination.FieldValueConjunction, options => options.Ignore())
                .ForMember(destination => destination.NestedClauses, options => options.Ignore());
        }
    }
}
