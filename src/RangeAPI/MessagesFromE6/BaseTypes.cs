/*
 * Six top-level categories of incoming message, from callbacks to notifications.
 */
namespace PRIBEVIO.E6.RangeAPI.MessagesFromE6
{
    internal enum BaseTypes
    {
        Callback,
        FunctionResponse,
        RequestResponse,
        Response,
        Return,
        Notify
    }
}
