/*
 * Web-service WorkflowDefault to local model; only the base ID and Modified rules are added to the
 * default map.
 */
using System.Linq.Expressions;
using NormeTix.Droid.SynchronisationWS;
using AutoMapper;
using NormeTix.Extensions;
using WorkflowDefault = NormeTix.Models.WorkflowDefault;

namespace NormeTix.Droid.Mapping
{
	public class WorkflowDefaultFromWsProfile : BaseFromWsProfile<SynchronisationWS.WorkflowDefault, WorkflowDefault>
	{ }
}
