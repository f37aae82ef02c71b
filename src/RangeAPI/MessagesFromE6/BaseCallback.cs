/*
 * Second parse of a callback, reading only Name to choose the concrete type.
 */
namespace PRIBEVIO.E6.RangeAPI.MessagesFromE6
{
    class BaseCallback : Base
    {
        public CallbackTypes Name { get; set; }
    }
}
