/*
 * Web-service Unit to local model with only the base rules.
 */
using NormeTix.Droid.SynchronisationWS;
using Unit = NormeTix.Models.Unit;

namespace NormeTix.Droid.Mapping
{
	public class UnitFromWsProfile : BaseFromWsProfile<SynchronisationWS.Unit, Unit>
	{ }
}
