/*
 * Maps a SynchronisationWS.Job from the web service onto a Models.Job. It starts from the
 * expression returned by the base Setup and then overrides twelve date members. Each override
 * reads the source member of the same name and passes it through the ToLong extension, so the
 * destination gets the value ToLong produces rather than the raw source value. Members not listed
 * here keep whatever mapping the base profile gives them. The JobLog profile repeats these twelve
 * overrides member for member.
 */
using NormeTix.Extensions;
using AutoMapper;

namespace NormeTix.Droid.Mapping
{
    public class JobFromWsProfile : BaseFromWsProfile<SynchronisationWS.Job, Models.Job>
    {
        protected override IMappingExpression<SynchronisationWS.Job, Models.Job> Setup()
        {
            // base.Setup must run first because these overrides are added to the expression it
            // returns. Returning the chained expression gives the caller of Setup the combined
            // map.
            return base.Setup()
                .ForMember(destination => destination.ScheduleDate, options =>
                {
                    // MapFrom replaces AutoMapper's default same-name copy for ScheduleDate.
                    // Without it, the source value would be matched by name with no ToLong
                    // conversion.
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
                    // CreatedDate is mapped here from the source, whereas the JobAction profile
                    // ignores its own CreatedDate.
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
                    // ActualModified also appears in the JobAction, JobActionReferenceItem and
                    // JobComment profiles, each time through ToLong.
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
                    // MadeSafeDate is the last override in the chain, so its ForMember result is
                    // what Setup returns.
                    options.MapFrom(source => source.MadeSafeDate.ToLong());
                });
        }
    }
}
