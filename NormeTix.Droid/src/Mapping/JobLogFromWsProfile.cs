/*
 * Maps a SynchronisationWS.JobLog onto a Models.JobLog, adding twelve date overrides to the
 * expression returned by the base Setup. Every override reads the source member of the same name
 * and converts it with the ToLong extension before assignment. Members left out of this list fall
 * back to the base profile's mapping. The overrides match the Job profile member for member, so a
 * change to one list leaves the two maps differing unless it is repeated in the other.
 */
using AutoMapper;
using NormeTix.Extensions;

namespace NormeTix.Droid.Mapping
{
    public class JobLogFromWsProfile : BaseFromWsProfile<SynchronisationWS.JobLog, Models.JobLog>
    {
        protected override IMappingExpression<SynchronisationWS.JobLog, Models.JobLog> Setup()
        {
            // The overrides attach to whatever expression base.Setup returns, so the base
            // profile's configuration stays in effect for every member not named below.
            return base.Setup()
                .ForMember(destination => destination.ScheduleDate, options =>
                {
                    // With this MapFrom, ScheduleDate is no longer copied by name. The destination
                    // receives the result of ToLong on the source's ScheduleDate.
                    options.MapFrom(source => source.ScheduleDate.ToLong());
                })
                .ForMember(destination => destination.DueDate, options =>
                {
                    options.MapFrom(source => source.DueDate.ToLong());
                })
                .ForMember(destination => destination.ApprovedDate, options =>
                {
                    options.MapFrom(source => source.ApprovedDate.ToLong());
                })
                .ForMember(destination => destination.CreatedDate, options =>
                {
                    // Unlike the JobAction profile, which ignores CreatedDate, this map fills
                    // CreatedDate from the source.
                    options.MapFrom(source => source.CreatedDate.ToLong());
                })
                .ForMember(destination => destination.CompletedDate, options =>
                {
                    options.MapFrom(source => source.CompletedDate.ToLong());
                })
                .ForMember(destination => destination.AssignedDate, options =>
                {
                    options.MapFrom(source => source.AssignedDate.ToLong());
                })
                .ForMember(destination => destination.AuditDate, options =>
                {
                    options.MapFrom(source => source.AuditDate.ToLong());
                })
                .ForMember(destination => destination.ETSRecordedDate, options =>
                {
                    options.MapFrom(source => source.ETSRecordedDate.ToLong());
                })
                .ForMember(destination => destination.ActualModified, options =>
                {
                    // ActualModified is converted the same way as the scheduling dates in this
                    // list.
                    options.MapFrom(source => source.ActualModified.ToLong());
                })
                .ForMember(destination => destination.PlannedStart, options =>
                {
                    options.MapFrom(source => source.PlannedStart.ToLong());
                })
                .ForMember(destination => destination.PlannedCompletion, options =>
                {
                    options.MapFrom(source => source.PlannedCompletion.ToLong());
                })
                .ForMember(destination => destination.MadeSafeDate, options =>
                {
                    // This final override ends the chain, and the expression it returns is the one
                    // Setup hands back.
                    options.MapFrom(source => source.MadeSafeDate.ToLong());
                });
        }
    }
}
