/*
 * Web-service Workflow to local model using only the base ID and Modified rules.
 */
using System.Linq.Expressions;
using NormeTix.Droid.SynchronisationWS;
using AutoMapper;
using NormeTix.Extensions;
using Workflow = NormeTix.Models.Workflow;

namespace NormeTix.Droid.Mapping
{
	public class WorkflowFromWsProfile : BaseFromWsProfile<SynchronisationWS.Workflow, Workflow>
	{ }
}
