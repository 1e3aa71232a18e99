/*
 * Registration outcomes: two successes, one of them needing a password change.
 */
namespace NormeTix.LocalModels
{
    public enum RegistrationResponse
    {
        Success = 0,
        TooManyDevicesForUser = 1,
        AuthenticaionFailure = 2,
        SuccessWithChangePassword = 3
    }
}
