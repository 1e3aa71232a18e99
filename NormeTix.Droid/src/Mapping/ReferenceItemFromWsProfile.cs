/*
 * Web-service ReferenceItem to local model, using just the base ID and Modified rules.
 */
using System.Linq.Expressions;
using NormeTix.Droid.SynchronisationWS;
using AutoMapper;
using NormeTix.Extensions;
using ReferenceItem = NormeTix.Models.ReferenceItem;

namespace NormeTix.Droid.Mapping
{
	public class ReferenceItemFromWsProfile : BaseFromWsProfile<SynchronisationWS.ReferenceItem, ReferenceItem>
	{ }
}
