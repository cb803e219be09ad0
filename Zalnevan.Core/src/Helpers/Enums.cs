/*
 * ServerStatusCode values equal the matching HTTP status codes; SyncError holds numeric sync error
 * codes.
 */
namespace Zalnevan.Core.Helpers
{
    public enum ServerStatusCode
    {
        BadRequest = 400,
        Unauthorized = 401,
        Forbidden = 403,
        Timeout = 408,
        Unavailable = 503
    }

    public enum SyncError
    {
        AlredyRegisteredEmail = 1,
        PasswordTooCommon = 15
    }

}
