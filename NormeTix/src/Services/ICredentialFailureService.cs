/*
 * Recognises credential-failure messages and handles them asynchronously; optional inputs include
 * messages not to handle, username, current password, single sign-on, token scheme and host.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeTix.Services
{
    public interface ICredentialFailureService
    {
        bool ExceptionMessageIsCredentialFailure(string message);
        Task<IHandleCredentialFailureResult> HandleCredentialFailure(string message, List<string> dontHandle = null, string username = null
            , string currentPassword = null, bool skipCurrentPasswordCheck = false, bool usingSingleSignOn = false
            , string tokenScheme = null, string hostUrl = null);
    }
}
