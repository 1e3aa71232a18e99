/*
 * Result contract with a success flag, a user-notified flag and a current and new password pair,
 * all of which callers can read and write.
 */
namespace NormeTix.Services
{
    public interface IHandleCredentialFailureResult
    {
        bool Success { get; set; }
        bool UserNotified { get; set; }
        string CurrentPassword { get; set; }
        string NewPassword { get; set; }
    }
}
