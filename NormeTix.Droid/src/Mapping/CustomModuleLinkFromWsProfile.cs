/*
 * Web-service CustomModuleLink to local model, adding two ignored members to the base ID and
 * Modified rules.
 */
using System.Linq.Expressions;
using NormeTix.Droid.SynchronisationWS;
using AutoMapper;
using NormeTix.Extensions;
using CustomModuleLink = NormeTix.Models.CustomModuleLink;

namespace NormeTix.Droid.Mapping
{
    public class CustomModuleLinkFromWsProfile : BaseFromWsProfile<SynchronisationWS.CustomModuleLink, CustomModuleLink>
    {
        protected override IMappingExpression<SynchronisationWS.CustomModuleLink, CustomModuleLink> Setup()
        {
            // Ignored members are left untouched on the destination, so they keep whatever value
            // it already holds.
            return base.Setup()
                .ForMember(destination => destination.InspectionUniqueID, options => options.Ignore())
                .ForMember(destination => destination.SourceTableUniqueID, options => options.Ignore());
        }
    }
}
