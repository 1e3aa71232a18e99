/*
 * Web-service PointType to local model, relying only on the base ID and Modified rules.
 */
using System.Linq.Expressions;
using NormeTix.Droid.SynchronisationWS;
using AutoMapper;
using NormeTix.Extensions;
using PointType = NormeTix.Models.PointType;

namespace NormeTix.Droid.Mapping
{
	public class PointTypeFromWsProfile : BaseFromWsProfile<SynchronisationWS.PointType, PointType>
	{ }
}
