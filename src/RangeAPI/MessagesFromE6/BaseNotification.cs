/*
 * Second parse of a notification, reading only Name to choose the concrete type.
 */
namespace PRIBEVIO.E6.RangeAPI.MessagesFromE6
{
    class BaseNotification : Base
    {
        public NotificationTypes Name { get; set; }
    }
}
