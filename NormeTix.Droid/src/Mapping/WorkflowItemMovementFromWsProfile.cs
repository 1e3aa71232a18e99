/*
 * Web-service WorkflowItemMovement to local model; only the base ID and Modified rules are added
 * to the default map.
 */
using System.Linq.Expressions;
using NormeTix.Droid.SynchronisationWS;
using AutoMapper;
using NormeTix.Extensions;
using WorkflowItemMovement = NormeTix.Models.WorkflowItemMovement;

namespace NormeTix.Droid.Mapping
{
	public class WorkflowItemMovementFromWsProfile : BaseFromWsProfile<SynchronisationWS.WorkflowItemMovement, WorkflowItemMovement>
	{ }
}
