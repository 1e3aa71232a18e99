/*
 * Configures AutoMapper to convert an app-side Models.Asset into the SynchronisationWS.Asset shape
 * used by the synchronisation service. The class derives from a generic base profile parameterised
 * with the same source and destination pair, and overrides its Setup hook. The override keeps
 * whatever the base configures and then adds 53 explicit member rules. These cover
 * ConstructionDate, DisposalDate, ConditionDate and CustomDate1 to CustomDate50. Each rule routes
 * the source date through the AsUnixTime extension from NormeTix.Extensions before it reaches the
 * destination member. Any member not named here is left to the base configuration or to
 * AutoMapper's default same-name matching.
 */
using NormeTix.Extensions;
using AutoMapper;

namespace NormeTix.Droid.Mapping
{
    /// <summary>
    /// The generic arguments fix the direction of this map as Models.Asset to
    /// SynchronisationWS.Asset. Mapping a service asset back into a model needs its own map,
    /// because nothing in this class registers the reverse direction. The two Asset types share a
    /// simple name, so each is always written with its namespace prefix to keep the source and
    /// destination apart. This type is a mapping profile only: it declares no fields and keeps no
    /// state of its own, so its behaviour comes entirely from the rules built in Setup.
    /// </summary>
    public class AssetToWsProfile : BaseToWsProfile<Models.Asset, SynchronisationWS.Asset>
    {
        /// <summary>
        /// Calling base.Setup() first and chaining onto the expression it returns keeps the shared
        /// configuration. Each ForMember below then adds to it, and in AutoMapper a later rule for
        /// the same destination member replaces an earlier one. The source property and the
        /// destination property always have the same name, so only the AsUnixTime call changes the
        /// value on its way across. When a new date property is added to both Asset types, it needs
        /// its own ForMember line here. Without one it would get only default same-name mapping and
        /// skip the AsUnixTime conversion. The list runs without gaps from CustomDate1 to
        /// CustomDate50.
        /// </summary>
        protected override IMappingExpression<Models.Asset, SynchronisationWS.Asset> Setup() => base.Setup()
            .ForMember(destination => destination.ConstructionDate, options => options.MapFrom(source => source.ConstructionDate.AsUnixTime()))
            .ForMember(destination => destination.DisposalDate, options => options.MapFrom(source => source.DisposalDate.AsUnixTime()))
            .ForMember(destination => destination.ConditionDate, options => options.MapFrom(source => source.ConditionDate.AsUnixTime()))
            .ForMember(destination => destination.CustomDate1, options => options.MapFrom(source => source.CustomDate1.AsUnixTime()))
            .ForMember(destination => destination.CustomDate2, options => options.MapFrom(source => source.CustomDate2.AsUnixTime()))
            .ForMember(destination => destination.CustomDate3, options => options.MapFrom(source => source.CustomDate3.AsUnixTime()))
            .ForMember(destination => destination.CustomDate4, options => options.MapFrom(source => source.CustomDate4.AsUnixTime()))
            .ForMember(destination => destination.CustomDate5, options => options.MapFrom(source => source.CustomDate5.AsUnixTime()))
            .ForMember(destination => destination.CustomDate6, options => options.MapFrom(source => source.CustomDate6.AsUnixTime()))
            .ForMember(destination => destination.CustomDate7, options => options.MapFrom(source => source.CustomDate7.AsUnixTime()))
            .ForMember(destination => destination.CustomDate8, options => options.MapFrom(source => source.CustomDate8.AsUnixTime()))
            .ForMember(destination => destination.CustomDate9, options => options.MapFrom(source => source.CustomDate9.AsUnixTime()))
            .ForMember(destination => destination.CustomDate10, options => options.MapFrom(source => source.CustomDate10.AsUnixTime()))
            .ForMember(destination => destination.CustomDate11, options => options.MapFrom(source => source.CustomDate11.AsUnixTime()))
            .ForMember(destination => destination.CustomDate12, options => options.MapFrom(source => source.CustomDate12.AsUnixTime()))
            .ForMember(destination => destination.CustomDate13, options => options.MapFrom(source => source.CustomDate13.AsUnixTime()))
            .ForMember(destination => destination.CustomDate14, options => options.MapFrom(source => source.CustomDate14.AsUnixTime()))
            .ForMember(destination => destination.CustomDate15, options => options.MapFrom(source => source.CustomDate15.AsUnixTime()))
            .ForMember(destination => destination.CustomDate16, options => options.MapFrom(source => source.CustomDate16.AsUnixTime()))
            .ForMember(destination => destination.CustomDate17, options => options.MapFrom(source => source.CustomDate17.AsUnixTime()))
            .ForMember(destination => destination.CustomDate18, options => options.MapFrom(source => source.CustomDate18.AsUnixTime()))
            .ForMember(destination => destination.CustomDate19, options => options.MapFrom(source => source.CustomDate19.AsUnixTime()))
            .ForMember(destination => destination.CustomDate20, options => options.MapFrom(source => source.CustomDate20.AsUnixTime()))
            .ForMember(destination => destination.CustomDate21, options => options.MapFrom(source => source.CustomDate21.AsUnixTime()))
            .ForMember(destination => destination.CustomDate22, options => options.MapFrom(source => source.CustomDate22.AsUnixTime()))
            .ForMember(destination => destination.CustomDate23, options => options.MapFrom(source => source.CustomDate23.AsUnixTime()))
            .ForMember(destination => destination.CustomDate24, options => options.MapFrom(source => source.CustomDate24.AsUnixTime()))
            .ForMember(destination => destination.CustomDate25, options => options.MapFrom(source => source.CustomDate25.AsUnixTime()))
            .ForMember(destination => destination.CustomDate26, options => options.MapFrom(source => source.CustomDate26.AsUnixTime()))
            .ForMember(destination => destination.CustomDate27, options => options.MapFrom(source => source.CustomDate27.AsUnixTime()))
            .ForMember(destination => destination.CustomDate28, options => options.MapFrom(source => source.CustomDate28.AsUnixTime()))
            .ForMember(destination => destination.CustomDate29, options => options.MapFrom(source => source.CustomDate29.AsUnixTime()))
            .ForMember(destination => destination.CustomDate30, options => options.MapFrom(source => source.CustomDate30.AsUnixTime()))
            .ForMember(destination => destination.CustomDate31, options => options.MapFrom(source => source.CustomDate31.AsUnixTime()))
            .ForMember(destination => destination.CustomDate32, options => options.MapFrom(source => source.CustomDate32.AsUnixTime()))
            .ForMember(destination => destination.CustomDate33, options => options.MapFrom(source => source.CustomDate33.AsUnixTime()))
            .ForMember(destination => destination.CustomDate34, options => options.MapFrom(source => source.CustomDate34.AsUnixTime()))
            .ForMember(destination => destination.CustomDate35, options => options.MapFrom(source => source.CustomDate35.AsUnixTime()))
            .ForMember(destination => destination.CustomDate36, options => options.MapFrom(source => source.CustomDate36.AsUnixTime()))
            .ForMember(destination => destination.CustomDate37, options => options.MapFrom(source => source.CustomDate37.AsUnixTime()))
            .ForMember(destination => destination.CustomDate38, options => options.MapFrom(source => source.CustomDate38.AsUnixTime()))
            .ForMember(destination => destination.CustomDate39, options => options.MapFrom(source => source.CustomDate39.AsUnixTime()))
            .ForMember(destination => destination.CustomDate40, options => options.MapFrom(source => source.CustomDate40.AsUnixTime()))
            .ForMember(destination => destination.CustomDate41, options => options.MapFrom(source => source.CustomDate41.AsUnixTime()))
            .ForMember(destination => destination.CustomDate42, options => options.MapFrom(source => source.CustomDate42.AsUnixTime()))
            .ForMember(destination => destination.CustomDate43, options => options.MapFrom(source => source.CustomDate43.AsUnixTime()))
            .ForMember(destination => destination.CustomDate44, options => options.MapFrom(source => source.CustomDate44.AsUnixTime()))
            .ForMember(destination => destination.CustomDate45, options => options.MapFrom(source => source.CustomDate45.AsUnixTime()))
            .ForMember(destination => destination.CustomDate46, options => options.MapFrom(source => source.CustomDate46.AsUnixTime()))
            .ForMember(destination => destination.CustomDate47, options => options.MapFrom(source => source.CustomDate47.AsUnixTime()))
            .ForMember(destination => destination.CustomDate48, options => options.MapFrom(source => source.CustomDate48.AsUnixTime()))
            .ForMember(destination => destination.CustomDate49, options => options.MapFrom(source => source.CustomDate49.AsUnixTime()))
            .ForMember(destination => destination.CustomDate50, options => options.MapFrom(source => source.CustomDate50.AsUnixTime()));
    }
}
