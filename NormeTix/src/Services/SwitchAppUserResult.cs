/*
 * Success is the zero member, so an unassigned value reads as Success.
 */
namespace NormeTix.Services
{
    public enum SwitchAppUserResult
    {
        Success,
        Failed,
        ForceLogout,
        ForceFullLogin,
        UnlockScreen,
        UnexpectedFailure,
        FailedToReRegisterUser
    }
}
