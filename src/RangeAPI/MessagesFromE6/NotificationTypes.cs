/*
 * Four notification kinds: a round or shot report, or an update to either.
 */
namespace PRIBEVIO.E6.RangeAPI.MessagesFromE6
{
    public enum NotificationTypes
    {
        ReportRound,
        ReportShot,
        ReportShotUpdate,
        ReportRoundUpdate
    }
}
