/*
 * Builds the game around one GameState by linking the player list, the two device slots and two
 * simulator API connections. The constructor creates the state, the interop handlers and both
 * connections. Then, under connectingLock, it subscribes to slot and player events and applies the
 * state of devices already present. Each connected device gets an SDKHandler that takes its
 * conditions from GetEnvironment. When the range API connects, every current player is sent to it,
 * and a background task resends those not yet confirmed every three seconds. Dispose unsubscribes
 * all events before disposing the connections and the state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRIBEVIO.E6.FlightEquation;
using PRIBEVIO.E6.Players;
using PRIBEVIO.E6.RangeAPI;
using PRIBEVIO.E6.TruSimAPI;
using PRIBEVIO.SDK;
using static PRIBEVIO.SDK.FlightEquation;

namespace PRIBEVIO.E6
{
   public sealed class DataManager : IDisposable
   {
      private readonly IPlayerDataSource playerDataSource;
      private readonly DeviceAPI facade;
      private readonly TruSimAPI.Connection truSimConnection;
      private readonly RangeAPI.Connection rangeApiConnection;
      private readonly object disposedLock = new object();
      private readonly object connectingLock = new object();
      private volatile bool disposed;
      private readonly RangeAPI.InteropHandler handlerE6Range;
      private readonly TruSimAPI.InteropHandler handlerE6TruSim;
      private readonly GameState stateMachine;

      /// <summary>
      /// Trimmed, upper-cased guids of players sent to the range API but not yet confirmed; guarded
      /// by playersAddedToE6Lock.
      /// </summary>
      readonly List<string> playersAddedToE6 = new List<string>();
      readonly object playersAddedToE6Lock = new object();

      public DataManager(
         IPlayerDataSource playerDataSource,
         DeviceAPI facade,
         IE6ProcessManager e6ProcessManager,
         Action<bool> gameInProgressChanged)
      {
         this.playerDataSource = playerDataSource;
         this.facade = facade;
         this.stateMachine = new GameState(this.playerDataSource, gameInProgressChanged);
         this.handlerE6Range = new RangeAPI.InteropHandler(this.stateMachine, this.playerDataSource, OnE6ConfirmedPlayerAdded);
         this.handlerE6TruSim = new TruSimAPI.InteropHandler(this.stateMachine);
         this.truSimConnection = new TruSimAPI.Connection(e6ProcessManager, this.handlerE6TruSim, this.OnTruSimAPIConnected);
         this.rangeApiConnection = new RangeAPI.Connection(e6ProcessManager, this.handlerE6Range, this.OnRangeAPIConnected);
         // The handler and the connection each refer to the other, so the handler gets its
         // connection only once the connection exists.
         this.handlerE6Range.RangeAPIConnection = this.rangeApiConnection;

         // The lock is re-entrant, so the direct calls below take it again without blocking, while
         // a slot event raised meanwhile waits until the devices already present have their
         // handlers.
         lock (this.connectingLock)
         {
            this.facade.Left.ConnectionStateChange += this.ConnectionStateChange;
            this.facade.Right.ConnectionStateChange += this.ConnectionStateChange;

            this.playerDataSource.PlayerAdded += this.PlayerDataSource_PlayerAdded;
            this.playerDataSource.PlayerDeleted += this.PlayerDataSource_PlayerDeleted;
            if (this.facade.Left.Device != null) ConnectionStateChange(this.facade.Left, true);
            if (this.facade.Right.Device != null) ConnectionStateChange(this.facade.Right, true);
         }
      }
      public void Dispose()
      {
         lock (this.disposedLock)
         {
            // Only the first call tears down; the flag also ends the player resend task.
            if (this.disposed) return;
            this.disposed = true;
         }
         this.playerDataSource.PlayerAdded -= this.PlayerDataSource_PlayerAdded;
         this.playerDataSource.PlayerDeleted -= this.PlayerDataSource_PlayerDeleted;
         this.facade.Left.ConnectionStateChange -= this.ConnectionStateChange;
         this.facade.Right.ConnectionStateChange -= this.ConnectionStateChange;

         this.rangeApiConnection.Dispose();
         this.truSimConnection.Dispose();
         this.stateMachine.Dispose();
      }
      public void ShutdownSimulator()
      {
         this.rangeApiConnection.ShutdownSimulator();
      }
      public void LockSimulator()
      {
         this.rangeApiConnection.LockSimulator();
      }
      public void ResetSimulator()
      {
         this.rangeApiConnection.ResetSimulator();
      }
      public bool ReloadCourse()
      {
         // No current game or a blank course name leaves the simulator untouched and returns
         // false.
         string courseName = this.stateMachine.CurrentGame?.Course.Params.CourseName;
         if (!string.IsNullOrWhiteSpace(courseName))
         {
            this.rangeApiConnection.LoadCourse(courseName);
            return true;
         }

         return false;
      }

      public bool ShotsFromDeviceEnabled
      {
         // A static setting on SDKHandler, so it applies to every device handler at once, not just
         // those of this manager.
         get { return SDKHandler.Enabled; }
         set { SDKHandler.Enabled = value; }
      }

      public bool GameInProgress => stateMachine.GameInProgress;

      /// <summary>
      /// Player list changes are passed straight on to the range API as they happen.
      /// </summary>
      void PlayerDataSource_PlayerDeleted(IPlayer player)
      {
         rangeApiConnection.RemovePlayerFromGame(player.E6Guid);
      }

      private void PlayerDataSource_PlayerAdded(IPlayer player)
      {
         this.rangeApiConnection.AddUser(player);
      }

      private void OnTruSimAPIConnected()
      {
         for (int i = 0; i < 2; i++)
            this.truSimConnection.SetConfigData(true);
      }

      private void OnE6ConfirmedPlayerAdded(string guid)
      {
         // Normalizing the guid the same way as when it was stored lets a confirmation match
         // regardless of case or surrounding spaces; an unknown guid is ignored.
         lock (this.playersAddedToE6Lock) this.playersAddedToE6.Remove(guid.SafeTrim().ToUpper());
      }

      private void OnRangeAPIConnected()
      {
         lock (this.playersAddedToE6Lock)
         {
            // A new connection starts from scratch: every player now in the list is pending again,
            // even those a previous connection had confirmed.
            this.playersAddedToE6.Clear();
            using (this.playerDataSource.Lock(out var playerList)) foreach (var rangeApiPlayer in playerList)
                  this.playersAddedToE6.Add(rangeApiPlayer.E6Guid.SafeTrim().ToUpper());

            ReAddPlayersToRangeAPI();
         }
         // Resends every 3 s until every pending player is confirmed or the manager is disposed;
         // the first pass waits 3 s because the sends above just went out, and an exception is
         // logged and ends the task.
         Task.Run(() =>
         {
            try
            {
               do
               {
                  System.Threading.Thread.Sleep(3000);
                  ReAddPlayersToRangeAPI();
               }
               while (!this.disposed && this.playersAddedToE6.Count > 0);
            }
            catch (Exception ex)
            {
               Console.WriteLine(ex);
               AppBase.TryToBreak(ex);
            }
         });
      }

      void ReAddPlayersToRangeAPI()
      {
         lock (playersAddedToE6Lock)
         {
            using (playerDataSource.Lock(out IReadOnlyList<Player> players))
            {
               foreach (Player player in players)
               {
                  // Only players still pending are sent again.
                  if (playersAddedToE6.Contains(player.E6Guid.SafeTrim().ToUpper()))
                     rangeApiConnection.AddUser(player);
               }
            }
         }
      }

      #region Devices
      /// <summary>
      /// Any existing handler is always disposed first, so a device never keeps two handlers;
      /// connected tells whether the device is now connected.
      /// </summary>
      private void ConnectionStateChange(DeviceSlot slot, bool connected)
      {
         // The lock serializes events from both slots with the constructor's initial pass.
         lock (this.connectingLock)
         {
            (slot.Device.ShotHandler as SDKHandler)?.Dispose();
            slot.Device.ShotHandler = connected
               ? new SDKHandler(slot.Device, PRIBEVIO.SDK.BallType.Normal, GetEnvironment, this.truSimConnection, this.stateMachine)
               : null;
         }
      }

      /// <summary>
      /// Builds flight conditions from the current shot's setup and the device's sensor; wind speed
      /// comes in mph and is converted at 0.44704, so 10 mph gives 4.4704 m/s.
      /// </summary>
      private PRIBEVIO.SDK.FlightEquation.Environment GetEnvironment(PRIBEVIO.SDK.Device dev)
      {
         var game = this.stateMachine.CurrentGame;
         var shot = this.stateMachine.ShotInProgress;
         double windSpeedMps = shot.Setup.Params.WindSpeed * 0.44704;
         var windAngleDegrees = shot.Setup.Params.WindDirection;
         var altimeter = dev.HasAltimeter ? dev.Altimeter : null;
         // With no altimeter the temperature is fixed at 80 °F; otherwise Celsius is converted, 20
         // °C giving 68 °F, even when UseAltimeterInGame is false.
         double temperatureF = altimeter == null ? 80.0 : altimeter.TemperatureDegC * (9.0 / 5.0) + 32.0;
         double pressurePSI;
         // Measured pressure is used only when the device allows it, 1013.25 mbar giving about
         // 14.70 psi; otherwise it is derived from course elevation less ElevationToPin, feet
         // converted to metres, so 1000 ft gives 304.8 m.
         if (altimeter != null && dev.UseAltimeterInGame)
            pressurePSI = altimeter.PressureMbar * 0.0145038;
         else
         {
            double elevationM = (game.TruSimEnvironment.Details.Elevation - shot.Setup.Params.ElevationToPin) * 0.3048;
            pressurePSI = AirPressureAndTempAtAltitude.GetPSI(elevationM, out _);
         }
         // Humidity is not measured and is always 70 percent.
         double humidityPercent = 70.0;

         return new PRIBEVIO.SDK.FlightEquation.Environment(windSpeedMps, windAngleDegrees, temperatureF, pressurePSI, humidityPercent);
      }
      #endregion


   }
}
