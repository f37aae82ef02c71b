// Stand-in for the launch monitor SDK (PRIBEVIO.SDK): a plain device that the host or a test drives
// by hand, calling the shot handler's callbacks in the order a launch monitor reports them.
using System;

namespace PRIBEVIO.SDK
{
    public interface IShotHandler
    {
        void OnStatusData(StatusData status);
        void OnBallLaunch(BallLaunch ball);
        void OnSpinData(SpinData spin);
        void OnClubData(ClubData club);
        void OnPuttBallLaunch(PuttBallLaunch puttBallLaunch);
        void OnPuttBallData(PuttBallData ballData);
        void OnPuttDownSwingData(PuttDownSwingData puttDownSwingData);
    }

    public class Altimeter
    {
        public double TemperatureDegC { get; set; }
        public double PressureMbar { get; set; }
    }

    public class Device
    {
        public IShotHandler ShotHandler { get; set; }
        public Altimeter Altimeter { get; set; }
        public bool HasAltimeter => Altimeter != null;
        public bool UseAltimeterInGame { get; set; }

        public void Swing(BallLaunch launch, SpinData spin, ClubData club)
        {
            ShotHandler?.OnBallLaunch(launch);
            ShotHandler?.OnSpinData(spin);
            ShotHandler?.OnClubData(club);
        }

        public void Putt(PuttBallLaunch launch, PuttBallData ballData, PuttDownSwingData downSwing)
        {
            ShotHandler?.OnPuttBallLaunch(launch);
            ShotHandler?.OnPuttBallData(ballData);
            ShotHandler?.OnPuttDownSwingData(downSwing);
        }
    }

    /// <summary>
    /// Holds the device plugged into one side; the event is raised with the device still set.
    /// </summary>
    public class DeviceSlot
    {
        public Device Device { get; private set; }
        public event Action<DeviceSlot, bool> ConnectionStateChange;

        public void Connect(Device device)
        {
            Device = device;
            ConnectionStateChange?.Invoke(this, true);
        }

        public void Disconnect()
        {
            if (Device == null) return;
            ConnectionStateChange?.Invoke(this, false);
            Device = null;
        }
    }

    public class DeviceAPI
    {
        public DeviceSlot Left { get; } = new DeviceSlot();
        public DeviceSlot Right { get; } = new DeviceSlot();
    }
}
