/*
 * Three top-level kinds of incoming message: acknowledgement, simulator command, or warning.
 */
namespace PRIBEVIO.E6.TruSimAPI.MessagesFromE6
{
    internal enum BaseTypes
    {
        ACK,
        SimCommand,
        Warning
    }
}
