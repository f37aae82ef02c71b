/*
 * Names the single response kind, which is adding a user.
 */
namespace PRIBEVIO.E6.RangeAPI.MessagesFromE6
{
    public enum ResponseTypes
    {
        AddUser
    }
}
