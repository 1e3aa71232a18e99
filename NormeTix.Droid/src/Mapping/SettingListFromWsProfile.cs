/*
 * Web-service SettingList to local model, using only the base ID and Modified rules.
 */
using NormeTix.Droid.SynchronisationWS;
using AutoMapper;
using NormeTix.Extensions;
using SettingList = NormeTix.Models.SettingList;

namespace NormeTix.Droid.Mapping
{
    public class SettingListFromWsProfile : BaseFromWsProfile<SynchronisationWS.SettingList, SettingList>
	{ }
}
