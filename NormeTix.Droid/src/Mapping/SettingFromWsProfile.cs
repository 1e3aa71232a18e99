/*
 * Web-service Setting to local model using only the base ID and Modified rules.
 */
using System.Linq.Expressions;
using NormeTix.Droid.SynchronisationWS;
using AutoMapper;
using NormeTix.Extensions;
using Setting = NormeTix.Models.Setting;

namespace NormeTix.Droid.Mapping
{
	public class SettingFromWsProfile : BaseFromWsProfile<SynchronisationWS.Setting, Setting>
	{ }
}
