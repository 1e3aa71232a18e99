/*
 * Web-service Specification to local model with only the base rules.
 */
using NormeTix.Droid.SynchronisationWS;
using Specification = NormeTix.Models.Specification;

namespace NormeTix.Droid.Mapping
{
    public class SpecificationFromWsProfile : BaseFromWsProfile<SynchronisationWS.Specification, Specification>
    { }
}
