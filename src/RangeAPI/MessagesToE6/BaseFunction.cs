/*
 * Outgoing function messages: Name is the concrete class's name and Type is always Function.
 */
namespace PRIBEVIO.E6.RangeAPI.MessagesToE6
{
    abstract class BaseFunction
    {
        public string Name
        {
            get
            {
                return GetType().Name;
            }
        }

        public string Type { get; } = "Function";
    }
}
