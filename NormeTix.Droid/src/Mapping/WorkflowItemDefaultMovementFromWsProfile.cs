/*
 * Web-service WorkflowItemDefaultMovement to local model; only the base ID and Modified rules are
 * added, and every other member is matched by name.
 */
using System.Linq.Expressions;
using NormeTix.Droid.SynchronisationWS;
using AutoMapper;
using NormeTix.Extensions;
using WorkflowItemDefaultMovement = NormeTix.Models.WorkflowItemDefaultMovement;

namespace NormeTix.Droid.Mapping
{
	public class WorkflowItemDefaultMovementFromWsProfile : BaseFromWsProfile<SynchronisationWS.WorkflowItemDefaultMovement, WorkflowItemDefaultMovement>
	{ }
}
