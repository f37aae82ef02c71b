/*
 * Six simulator commands, covering arming, data changes and shot completion.
 */
namespace PRIBEVIO.E6.TruSimAPI.MessagesFromE6
{
    internal enum SimCommands
    {
        Arm,
        Disarm,
        PlayerDataModified,
        ShotComplete,
        EnvironmentDataModified,
        SetBallData
    }
}
