/*
 * Outgoing request messages: Name is the concrete class's name and Type is always Request.
 */
namespace PRIBEVIO.E6.RangeAPI.MessagesToE6 {
    abstract class BaseRequest
    {
        public string Name {
            get
            {
                return GetType().Name;
            }
        }

        public string Type { get; } = "Request";
    }
}
