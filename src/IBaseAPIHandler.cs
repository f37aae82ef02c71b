/*
 * Declares a handler that takes one message string and returns nothing.
 */
namespace PRIBEVIO.E6
{
    internal interface IBaseAPIHandler
    {
        void Handle(string message);
    }
}
