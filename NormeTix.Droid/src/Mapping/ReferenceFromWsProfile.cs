/*
 * Web-service Reference to local model, relying only on the base ID and Modified rules.
 */
using System.Linq.Expressions;
using NormeTix.Droid.SynchronisationWS;
using AutoMapper;
using NormeTix.Extensions;
using Reference = NormeTix.Models.Reference;

namespace NormeTix.Droid.Mapping
{
	public class ReferenceFromWsProfile : BaseFromWsProfile<SynchronisationWS.Reference, Reference>
	{ }
}
