/*
 * Runs a console host around the bridge. Main builds the player list, a device API with one device
 * in its left slot, and a DataManager that ties them to a ProcessManager and prints each
 * game-in-progress change. Each typed line is split into words and handed to Run. Run dispatches
 * on the first word: sign-ups go to the E6 web services, add and remove go to PlayerDataSource,
 * swing and putt go to the device, and the rest go to DataManager. A bad line is reported and
 * reading goes on; end of input or quit ends the loop and disposes DataManager.
 */
using System;
using System.Globalization;
using System.Linq;
using PRIBEVIO.E6;
using PRIBEVIO.E6.Players;
using PRIBEVIO.SDK;
using WebE6 = PRIBEVIO.E6.WebServices.E6;

namespace Example
{
    /// <summary>
    /// Plays the host's part: it makes the bridge's classes, puts a device in the left slot and
    /// reads commands until quit.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Run reads arguments by their position in this list. For add full, the Foresight token is
        /// word 4, the handicap word 5, the hand word 6 and the name runs from word 7; for add
        /// limited, each of these sits one word earlier.
        /// </summary>
        private const string Help = @"commands:
  signup full <email> <password> <right|left> <name>
  signup limited <phone> <name>
  add full <email> <password> <foresight token> <handicap> <right|left> <name>
  add limited <phone> <foresight token> <handicap> <right|left> <name>
  remove <name>
  swing <ball mph> <launch deg> <azimuth deg> <back spin> <side spin> <club mph> <face deg> <path deg>
  putt <ball mph> <launch deg> <azimuth deg> <total spin> <spin axis deg> <putter mph> <face deg> <path deg>
  shots on|off
  lock | reset | reload | shutdown | help | quit";

        public static void Main()
        {
            var players = new PlayerDataSource();
            var devices = new DeviceAPI();
            var device = new Device();
            // Swing and putt commands go to this one device only.
            devices.Left.Connect(device);
            var dataManager = new DataManager(players, devices, new ProcessManager(),
               inProgress => Console.WriteLine("host: game in progress: " + inProgress));
            Console.WriteLine(Help);
            string line;
            // ReadLine gives null at end of input, which ends the loop like quit does; quit may
            // have spaces around it.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                try
                {
                    // Empty entries are dropped, so runs of spaces do not shift the word positions
                    // Run reads.
                    Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries), players, device, dataManager);
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
                {
                    // A number that does not parse gives FormatException, and too few words give
                    // IndexOutOfRangeException; any other exception leaves Main.
                    Console.WriteLine("host: bad command (" + e.Message + "); type help");
                }
            }
            // This is reached only when the loop ends.
            dataManager.Dispose();
        }

        private static void Run(string[] words, PlayerDataSource players, Device device, DataManager dataManager)
        {
            if (words.Length == 0) return;
            // Joins the words from the given index on with single spaces, so a name typed as "Ann
            // Lee" comes back as "Ann Lee".
            string Rest(int from) => string.Join(" ", words.Skip(from));
            // The invariant culture makes "1.5" parse with a decimal point whatever the machine's
            // locale is.
            double Number(int index) => double.Parse(words[index], CultureInfo.InvariantCulture);
            // Any word other than left, in any letter case, gives Right, so a misspelt hand is not
            // an error.
            Handedness Hand(int index) => words[index].ToLower() == "left" ? Handedness.Left : Handedness.Right;
            switch (words[0])
            {
                // The guard reads words[1], so a bare "signup" throws IndexOutOfRangeException and
                // is caught in Main. Any second word other than full falls through to the limited
                // sign-up below.
                case "signup" when words[1] == "full":
                    Report(WebE6.CreateFullUserWithoutPhoneNumber(new WebE6.API.Requests.CreateFullUserWithoutPhoneNumber
                    {
                        email = words[2], password = words[3], handedness = Hand(4).ToString().ToLower(), displayName = Rest(5),
                    }));
                    break;
                case "signup":
                    // The phone is stripped to its digits and sent unformatted; for example,
                    // "(555) 123-4567" becomes "5551234567".
                    Report(WebE6.CreateLimitedUserByPhoneNumber(new WebE6.API.Requests.CreateLimitedUserByPhoneNumber
                    {
                        phoneNumber = new PhoneNumberE6(words[2]).ToString(false), displayName = Rest(3),
                    }));
                    break;
                case "add":
                    // Any second word other than full adds a limited player.
                    bool full = words[1] == "full";
                    int at = full ? 4 : 3;
                    // A full player gets PhoneNumberE6.Empty, and a limited one gets a null email
                    // and password.
                    var data = new PlayerData
                    {
                        E6UserType = full ? E6UserType.Full : E6UserType.Limited,
                        E6FullUserEmail = full ? words[2] : null,
                        E6FullUserPassword = full ? words[3] : null,
                        E6LimitedUserPhoneNumber = full ? PhoneNumberE6.Empty : new PhoneNumberE6(words[2]),
                        LocalPlayerHandicap = int.Parse(words[at + 1]),
                        LocalPlayerHandedness = Hand(at + 2),
                        LocalPlayerName = Rest(at + 3),
                    };
                    // Add rejects a local duplicate or a failed E6 sign-in before the player is
                    // listed.
                    var result = players.Add(data, words[at]);
                    string added = null;
                    // Add appends the player, so on success the new player is read as the last
                    // entry of the snapshot.
                    if (result == AddPlayerResult.Success)
                        using (players.Lock(out var list)) added = " (E6 id " + list.Last().E6Guid + ")";
                    // For results other than Success and E6UpsertFailed, added stays null, and
                    // concatenating null adds nothing.
                    Console.WriteLine("host: add " + data.LocalPlayerName + ": " + result + (result == AddPlayerResult.E6UpsertFailed ? " - " + players.LastError : added));
                    break;
                case "remove":
                    Player player;
                    // Picks the first player whose name matches the rest of the line exactly;
                    // other players with the same name stay listed.
                    using (players.Lock(out var list)) player = list.FirstOrDefault(p => p.LocalPlayerName == Rest(1));
                    // Remove is called only when a player was found, because && stops at the null
                    // check.
                    Console.WriteLine("host: remove " + Rest(1) + ": " + (player != null && players.Remove(player) ? "removed" : "no such player"));
                    break;
                case "swing":
                    // The club values are narrowed to float, while the ball and spin values stay
                    // double.
                    device.Swing(new BallLaunch { BallSpeedMPH = Number(1), LaunchAngleDeg = Number(2), AzimuthDeg = Number(3) },
                        new SpinData { BackSpinRPM = Number(4), SideSpinRPM = Number(5) },
                        new ClubData { ClubSpeedMPH = (float)Number(6), FaceAngleDeg = (float)Number(7), HorizontalPathDeg = (float)Number(8) });
                    break;
                case "putt":
                    device.Putt(new PuttBallLaunch { BallSpeedMPH = Number(1), LaunchAngleDeg = Number(2), AzimuthDeg = Number(3) },
                        new PuttBallData { TotalSpinRPM = Number(4), SpinAxisDeg = Number(5) },
                        new PuttDownSwingData { ClubSpeedMPH = Number(6), FaceAngleDeg = Number(7), HorizontalPathDeg = Number(8) });
                    break;
                case "shots":
                    // Any word other than on turns device shots off; the message prints the value
                    // read back from DataManager.
                    dataManager.ShotsFromDeviceEnabled = words[1] == "on";
                    Console.WriteLine("host: shots from the device " + (dataManager.ShotsFromDeviceEnabled ? "on" : "off"));
                    break;
                case "lock": dataManager.LockSimulator(); break;
                case "reset": dataManager.ResetSimulator(); break;
                case "reload": Console.WriteLine("host: reload course: " + dataManager.ReloadCourse()); break;
                case "shutdown": dataManager.ShutdownSimulator(); break;
                case "help": Console.WriteLine(Help); break;
                default: Console.WriteLine("host: unknown command; type help"); break;
            }
        }

        /// <summary>
        /// Prints the new account id on success, or the error detail otherwise.
        /// </summary>
        private static void Report(WebE6.Response<WebE6.API.Responses.CreateOrLogin> response)
        {
            Console.WriteLine(response.Successful
                ? "host: signed up, account " + response.ResponseSuccess.id
                : "host: sign-up failed: " + response.ResponseError.detail);
        }
    }
}
