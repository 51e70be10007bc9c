namespace Calbelia
{
    /// <summary>
    /// Result codes of the device manager's replies (sign-in, account and backup requests). The
    /// values are HTTP status codes; STATUS_SUCCESS is the backup replies' name for OK.
    /// </summary>
    public enum HttpStatusCodes
    {
        OK = 200,
        STATUS_SUCCESS = 200,
        NoContent = 204,
        Unauthorized = 401,
        NotFound = 404,
        Conflict = 409,
        PreconditionFailed = 412,
        Locked = 423,
        INTERNAL_SERVER_ERROR = 500,
        ServiceUnavailable = 503,
    }
}
