/*
 * Web-service RoadClass to local model, relying only on the base ID and Modified rules.
 */
using System.Linq.Expressions;
using NormeTix.Droid.SynchronisationWS;
using AutoMapper;
using NormeTix.Extensions;
using RoadClass = NormeTix.Models.RoadClass;

namespace NormeTix.Droid.Mapping
{
    public class RoadClassFromWsProfile : BaseFromWsProfile<SynchronisationWS.RoadClass, RoadClass>
	{ }
}
