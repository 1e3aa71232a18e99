/*
 * Web-service WorkflowItem to local model, relying only on the base ID and Modified rules.
 */
using System.Linq.Expressions;
using NormeTix.Droid.SynchronisationWS;
using AutoMapper;
using NormeTix.Extensions;
using WorkflowItem = NormeTix.Models.WorkflowItem;

namespace NormeTix.Droid.Mapping
{
	public class WorkflowItemFromWsProfile : BaseFromWsProfile<SynchronisationWS.WorkflowItem, WorkflowItem>
	{ }
}
