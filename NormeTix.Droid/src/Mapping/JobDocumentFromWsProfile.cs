/*
 * Maps SynchronisationWS.JobDocument to Models.JobDocument using only the base profile's
 * configuration.
 */
using AutoMapper;

namespace NormeTix.Droid.Mapping
{
    public class JobDocumentFromWsProfile : BaseFromWsProfile<SynchronisationWS.JobDocument, Models.JobDocument>
    {

    }
}
