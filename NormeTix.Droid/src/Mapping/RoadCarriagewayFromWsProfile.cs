/*
 * Web-service RoadCarriageway to local model; only the base ID and Modified rules are added to the
 * default map.
 */
using System.Linq.Expressions;
using NormeTix.Droid.SynchronisationWS;
using AutoMapper;
using NormeTix.Extensions;
using RoadCarriageway = NormeTix.Models.RoadCarriageway;

namespace NormeTix.Droid.Mapping
{
	public class RoadCarriagewayFromWsProfile : BaseFromWsProfile<SynchronisationWS.RoadCarriageway, RoadCarriageway>
	{ }
}
