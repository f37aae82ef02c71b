/*
 * Login attempt results: success, four named failures, or an unknown or empty error.
 */
namespace PRIBEVIO.E6.Players
{
    public enum FSXLoginResponse
    {
        Success,
        UserNotFound,
        UserBlocked,
        UserAccountWaitingActivation,
        PasswordNotMatching,
        UnknownError,
        EmptyError
    }
}
