/*
 * Web-service JobType to local model with only the base rules.
 */
using NormeTix.Droid.SynchronisationWS;
using NormeTix.Extensions;
using AutoMapper;
using JobType = NormeTix.Models.JobType;

namespace NormeTix.Droid.Mapping
{
    public class JobTypeFromWsProfile : BaseFromWsProfile<SynchronisationWS.JobType, JobType>
    {
    }
}
