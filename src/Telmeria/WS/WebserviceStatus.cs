/*
 * Status codes that a WebServiceException carries; UnknownError is listed first, so it is the
 * enum's default value.
 */
namespace Telmeria.WS
{
    public enum WebserviceStatus
    {
        UnknownError,
        UserAlreadyExist,
        InvalidParam,
        BadIdentifiers,
        UnknownUser,
        Unauthorized,
        NotFound,
        QuotaExceeded,
        AlreadyPublished,
        NotPublished,
        AccountNotActivated,
        ConnectionFailure,
        Timeout
    }
}
