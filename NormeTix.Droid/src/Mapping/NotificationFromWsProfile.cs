/*
 * Web-service Notification to local model, with two date fields converted like Modified.
 */
using System.Linq.Expressions;
using NormeTix.Droid.SynchronisationWS;
using AutoMapper;
using NormeTix.Extensions;
using Notification = NormeTix.Models.Notification;

namespace NormeTix.Droid.Mapping
{
    public class NotificationFromWsProfile : BaseFromWsProfile<SynchronisationWS.Notification, Notification>
    {
        protected override IMappingExpression<SynchronisationWS.Notification, Notification> Setup()
        {
            // DateCreated and DateRead both go through ToLong, the same conversion the base map
            // applies to Modified.
            return base.Setup()
                .ForMember(destination => destination.DateCreated, options => options.MapFrom(source => source.DateCreated.ToLong()))
                .ForMember(destination => destination.DateRead, options => options.MapFrom(source => source.DateRead.ToLong()));
        }
    }
}
