/*
 * Maps an Asset received from SynchronisationWS onto the app's Models.Asset, building on the
 * mapping configuration its generic base profile provides. The override takes the expression
 * returned by the base Setup and adds member rules for fifty-three date-related members:
 * ConstructionDate, DisposalDate, ConditionDate and CustomDate1 through CustomDate50. Each
 * member's source value goes through the ToLong extension from NormeTix.Extensions, and the result
 * is stored in the destination member of the same name. Members not named here keep whatever the
 * base configuration or AutoMapper's name-matching conventions give them.
 */
using AutoMapper;
using NormeTix.Extensions;

namespace NormeTix.Droid.Mapping
{
    /// <summary>
    /// The two type arguments fix the source as the web-service Asset and the destination as
    /// Models.Asset, so the expression this profile extends is typed for exactly that pair. Only
    /// Setup is overridden here; the rest of the profile's behaviour comes from BaseFromWsProfile.
    /// </summary>
    public class AssetFromWsProfile : BaseFromWsProfile<SynchronisationWS.Asset, Models.Asset>
    {
        /// <summary>
        /// Returns the mapping expression rather than registering a new one, so all rules added
        /// below attach to the same source-to-destination map the base class set up. A caller that
        /// chains further ForMember calls onto the result can still add rules or replace these
        /// ones.
        /// </summary>
        protected override IMappingExpression<SynchronisationWS.Asset, Models.Asset> Setup()
        {
            // Starting from base.Setup() keeps every rule the base profile defines; building a
            // fresh map here would lose them. In AutoMapper, a later ForMember for a member
            // replaces an earlier rule for that member, so these fifty-three entries take
            // precedence over any the base set for the same names. To add another date member, add
            // one more line of the same form. Without it, the member gets only the default
            // name-based mapping, and ToLong is not applied to it.
            return base.Setup()
                .ForMember(destination => destination.ConstructionDate, options => options.MapFrom(source => source.ConstructionDate.ToLong()))
                .ForMember(destination => destination.DisposalDate, options => options.MapFrom(source => source.DisposalDate.ToLong()))
                .ForMember(destination => destination.ConditionDate, options => options.MapFrom(source => source.ConditionDate.ToLong()))
                .ForMember(destination => destination.CustomDate1, options => options.MapFrom(source => source.CustomDate1.ToLong()))
                .ForMember(destination => destination.CustomDate2, options => options.MapFrom(source => source.CustomDate2.ToLong()))
                .ForMember(destination => destination.CustomDate3, options => options.MapFrom(source => source.CustomDate3.ToLong()))
                .ForMember(destination => destination.CustomDate4, options => options.MapFrom(source => source.CustomDate4.ToLong()))
                .ForMember(destination => destination.CustomDate5, options => options.MapFrom(source => source.CustomDate5.ToLong()))
                .ForMember(destination => destination.CustomDate6, options => options.MapFrom(source => source.CustomDate6.ToLong()))
                .ForMember(destination => destination.CustomDate7, options => options.MapFrom(source => source.CustomDate7.ToLong()))
                .ForMember(destination => destination.CustomDate8, options => options.MapFrom(source => source.CustomDate8.ToLong()))
                .ForMember(destination => destination.CustomDate9, options => options.MapFrom(source => source.CustomDate9.ToLong()))
                .ForMember(destination => destination.CustomDate10, options => options.MapFrom(source => source.CustomDate10.ToLong()))
                .ForMember(destination => destination.CustomDate11, options => options.MapFrom(source => source.CustomDate11.ToLong()))
                .ForMember(destination => destination.CustomDate12, options => options.MapFrom(source => source.CustomDate12.ToLong()))
                .ForMember(destination => destination.CustomDate13, options => options.MapFrom(source => source.CustomDate13.ToLong()))
                .ForMember(destination => destination.CustomDate14, options => options.MapFrom(source => source.CustomDate14.ToLong()))
                .ForMember(destination => destination.CustomDate15, options => options.MapFrom(source => source.CustomDate15.ToLong()))
                .ForMember(destination => destination.CustomDate16, options => options.MapFrom(source => source.CustomDate16.ToLong()))
                .ForMember(destination => destination.CustomDate17, options => options.MapFrom(source => source.CustomDate17.ToLong()))
                .ForMember(destination => destination.CustomDate18, options => options.MapFrom(source => source.CustomDate18.ToLong()))
                .ForMember(destination => destination.CustomDate19, options => options.MapFrom(source => source.CustomDate19.ToLong()))
                .ForMember(destination => destination.CustomDate20, options => options.MapFrom(source => source.CustomDate20.ToLong()))
                .ForMember(destination => destination.CustomDate21, options => options.MapFrom(source => source.CustomDate21.ToLong()))
                .ForMember(destination => destination.CustomDate22, options => options.MapFrom(source => source.CustomDate22.ToLong()))
                .ForMember(destination => destination.CustomDate23, options => options.MapFrom(source => source.CustomDate23.ToLong()))
                .ForMember(destination => destination.CustomDate24, options => options.MapFrom(source => source.CustomDate24.ToLong()))
                .ForMember(destination => destination.CustomDate25, options => options.MapFrom(source => source.CustomDate25.ToLong()))
                .ForMember(destination => destination.CustomDate26, options => options.MapFrom(source => source.CustomDate26.ToLong()))
                .ForMember(destination => destination.CustomDate27, options => options.MapFrom(source => source.CustomDate27.ToLong()))
                .ForMember(destination => destination.CustomDate28, options => options.MapFrom(source => source.CustomDate28.ToLong()))
                .ForMember(destination => destination.CustomDate29, options => options.MapFrom(source => source.CustomDate29.ToLong()))
                .ForMember(destination => destination.CustomDate30, options => options.MapFrom(source => source.CustomDate30.ToLong()))
                .ForMember(destination => destination.CustomDate31, options => options.MapFrom(source => source.CustomDate31.ToLong()))
                .ForMember(destination => destination.CustomDate32, options => options.MapFrom(source => source.CustomDate32.ToLong()))
                .ForMember(destination => destination.CustomDate33, options => options.MapFrom(source => source.CustomDate33.ToLong()))
                .ForMember(destination => destination.CustomDate34, options => options.MapFrom(source => source.CustomDate34.ToLong()))
                .ForMember(destination => destination.CustomDate35, options => options.MapFrom(source => source.CustomDate35.ToLong()))
                .ForMember(destination => destination.CustomDate36, options => options.MapFrom(source => source.CustomDate36.ToLong()))
                .ForMember(destination => destination.CustomDate37, options => options.MapFrom(source => source.CustomDate37.ToLong()))
                .ForMember(destination => destination.CustomDate38, options => options.MapFrom(source => source.CustomDate38.ToLong()))
                .ForMember(destination => destination.CustomDate39, options => options.MapFrom(source => source.CustomDate39.ToLong()))
                .ForMember(destination => destination.CustomDate40, options => options.MapFrom(source => source.CustomDate40.ToLong()))
                .ForMember(destination => destination.CustomDate41, options => options.MapFrom(source => source.CustomDate41.ToLong()))
                .ForMember(destination => destination.CustomDate42, options => options.MapFrom(source => source.CustomDate42.ToLong()))
                .ForMember(destination => destination.CustomDate43, options => options.MapFrom(source => source.CustomDate43.ToLong()))
                .ForMember(destination => destination.CustomDate44, options => options.MapFrom(source => source.CustomDate44.ToLong()))
                .ForMember(destination => destination.CustomDate45, options => options.MapFrom(source => source.CustomDate45.ToLong()))
                .ForMember(destination => destination.CustomDate46, options => options.MapFrom(source => source.CustomDate46.ToLong()))
                .ForMember(destination => destination.CustomDate47, options => options.MapFrom(source => source.CustomDate47.ToLong()))
                .ForMember(destination => destination.CustomDate48, options => options.MapFrom(source => source.CustomDate48.ToLong()))
                .ForMember(destination => destination.CustomDate49, options => options.MapFrom(source => source.CustomDate49.ToLong()))
                .ForMember(destination => destination.CustomDate50, options => options.MapFrom(source => source.CustomDate50.ToLong()));
        }
    }
}
