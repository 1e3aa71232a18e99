/*
 * Declares three refresh outcomes, and a contract that refreshes with an optional host. It returns
 * photo and document URIs asynchronously, each with a nullable expiry time.
 */
using System;
using System.Threading.Tasks;
using NormeTix.Data;

namespace NormeTix.Services
{
    public enum ThirdPartyInfoStatus
    {
        Unchanged,
        Refreshed,
        UnableToRefresh
    }
    
    public interface IThirdPartyInfoService
    {
        Task<ThirdPartyInfoStatus> RefreshThirdPartyInfo(string host = null);
        Task<Uri> GetPhotoUri();
        DateTime? GetPhotoExpiry();
        Task<Uri> GetDocumentUri();
        DateTime? GetDocumentExpiry();
    }
}
