/*
 * Maps AssetDocument to its SynchronisationWS counterpart using the base profile's setup
 * unchanged.
 */
using NormeTix.Models;

namespace NormeTix.Droid.Mapping
{
    public class AssetDocumentToWsProfile : BaseToWsProfile<AssetDocument, NormeTix.Droid.SynchronisationWS.AssetDocument>
    {
    }
}
