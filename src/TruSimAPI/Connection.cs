/*
 * Wraps the base API client to send typed messages to E6. Each public method hands one outbound
 * message object to SendJson. The messages cover ball data, club data, shot triggers and updates,
 * trajectory points, configuration, and a request for environment data.
 */
using System;

using PRIBEVIO.E6.TruSimAPI.MessagesToE6;

namespace PRIBEVIO.E6.TruSimAPI;

class Connection : BaseAPIClient<InteropHandler>
{
    public Connection(IE6ProcessManager e6ProcessManager, InteropHandler handler, Action onConnected)
        : base(e6ProcessManager, handler, onConnected, 2483,
               System.Guid.Parse("00000000-0000-0000-0000-000000000000"),
               "YOUR_APP_SECRET")
    {
    }

    public void SendBallData(SetBallData simData)
    {
        SendJson(simData);
    }

    public void SendClubData(SetClubData clubData)
    {
        SendJson(clubData);
    }

    public void SendShot()
    {
        SendJson(new SendShot());
    }

    public void SendUpdateShotData()
    {
        SendJson(new UpdateShotData());
    }

    public void SetBallTrajectoryData(SetBallTrajectoryData data)
    {
        SendJson(data);
    }

    public void SetConfigData(bool sendsTrajectory)
    {
        // Every config field is set explicitly instead of relying on the Data defaults.
        // StartBallAtImpact goes out as false even though Data defaults it to true. The
        // log-to-file and post-shot flags are read from the shared config each time this runs.
        var cfgData = new SetConfigData
        {
            ConfigData = new SetConfigData.Data
            {
                BallOnScreenDistance = -1,
                LogToFile = Config.Shared.E6Config_LogToFile,
                SendsTrajectory = sendsTrajectory,
                ShowBallOnScreen = true,
                ShowPostShot = Config.Shared.E6Config_ShowPostShot,
                UsesClubs = true,
                StartBallAtImpact = false,
            }
        };


        SendJson(cfgData);
    }

    public void GetEnvironmentData()
    {
        SendJson(new GetEnvironmentData());
    }
}
