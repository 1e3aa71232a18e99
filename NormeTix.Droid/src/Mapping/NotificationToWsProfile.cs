using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;
using AutoMapper;

namespace NormeTix.Droid.Mapping
{
    /// <summary>
    /// Maps a local Models.Notification to the service Notification. Both DateCreated and DateRead
    /// are converted with AsUnixTime, and every other member is left to the base outbound setup.
    /// </summary>
    public class NotificationToWsProfile: BaseToWsProfile<Models.Notification, SynchronisationWS.Notification>
    {
        protected override IMappingExpression<Models.Notification, SynchronisationWS.Notification> Setup()
        {
            // The base configuration is built first, and each chained ForMember then overrides
            // only its own destination member. DateRead gets the same conversion as DateCreated.
            return base.Setup()
                .ForMember(destination => destination.DateCreated,
                    options => options.MapFrom(source => source.DateCreated.AsUnixTime()))
                .ForMember(destination => destination.DateRead,
                    options => options.MapFrom(source => source.DateRead.AsUnixTime()));
        }
    }
}
