/*
 * Eight commands an acknowledgement can refer to, from the handshake to shot data updates.
 */
namespace PRIBEVIO.E6.TruSimAPI.MessagesFromE6
{
    internal enum ACKCommands
    {
        Handshake,
        GetEnvironmentData,
        SetBallTrajectory,
        SetBallData,
        SetClubData,
        SetConfigData,
        SendShot,
        UpdateShotData
    }
}
