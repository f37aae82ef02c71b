/*
 * Second parse of a response: Name chooses the concrete type, and the reply's Success flag is read
 * alongside it.
 */
namespace PRIBEVIO.E6.RangeAPI.MessagesFromE6
{
    class BaseResponse : Base
    {
        public bool Success { get; set; }

        public ResponseTypes Name { get; set; }
    }
}
