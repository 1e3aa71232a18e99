/*
 * Configures the Job-to-web-service map, the largest of these profiles. Starting from
 * base.Setup(), it replaces twelve date members so that each is sent as the value AsUnixTime gives
 * for the matching Job property. Members not listed keep the base rules.
 */
using AutoMapper;
using NormeTix.Models;
using NormeTix.Extensions;
using NormeTix.Droid.SynchronisationWS;

namespace NormeTix.Droid.Mapping
{
    public class JobToWsProfile : BaseToWsProfile<Models.Job, SynchronisationWS.Job>
    {
        /// <summary>
        /// The override chains onto base.Setup() rather than starting a new map, so the base
        /// configuration stays in the returned expression.
        /// </summary>
        protected override IMappingExpression<Models.Job, SynchronisationWS.Job> Setup()
        {
            // Each ForMember pairs a destination with the same-named source property. Because a
            // later ForMember on a member overrides earlier ones, these conversions take
            // precedence over anything base.Setup() set for those members.
            return base.Setup()
            .ForMember(destination => destination.ScheduleDate, options =>
                options.MapFrom(source => source.ScheduleDate.AsUnixTime()))
            .ForMember(destination => destination.DueDate, options =>
                options.MapFrom(source => source.DueDate.AsUnixTime()))
            .ForMember(destination => destination.ApprovedDate, options =>
                options.MapFrom(source => source.ApprovedDate.AsUnixTime()))
            .ForMember(destination => destination.CreatedDate, options =>
                options.MapFrom(source => source.CreatedDate.AsUnixTime()))
            .ForMember(destination => destination.CompletedDate, options =>
                options.MapFrom(source => source.CompletedDate.AsUnixTime()))
            .ForMember(destination => destination.AssignedDate, options =>
                options.MapFrom(source => source.AssignedDate.AsUnixTime()))
            .ForMember(destination => destination.AuditDate, options =>
                options.MapFrom(source => source.AuditDate.AsUnixTime()))
            .ForMember(destination => destination.ETSRecordedDate, options =>
                options.MapFrom(source => source.ETSRecordedDate.AsUnixTime()))
            .ForMember(destination => destination.ActualModified, options => 
                options.MapFrom(source => source.ActualModified.AsUnixTime()))
            .ForMember(destination => destination.PlannedStart, options =>
                options.MapFrom(source => source.PlannedStart.AsUnixTime()))
            .ForMember(destination => destination.PlannedCompletion, options =>
                options.MapFrom(source => source.PlannedCompletion.AsUnixTime()))
            .ForMember(destination => destination.MadeSafeDate, options =>
                options.MapFrom(source => source.MadeSafeDate.AsUnixTime()));
        }
    }
}
