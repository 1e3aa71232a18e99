using System.Threading.Tasks;

namespace NormeTix.WebServices
{
    /// <summary>
    /// The Common web service: password change and credential checks. HostUrl must be set before
    /// any call.
    /// </summary>
    public interface ICommonWsService
    {
        string HostUrl { get; set; }
        Task<ChangePasswordResult> ChangePassword(CommonCredentials credentials, string newPasswordHash);
        Task<CommonCredentials> CheckAuthorisation(CommonCredentials credentials);
    }
}
