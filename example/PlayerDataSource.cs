using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIBEVIO;
using PRIBEVIO.E6.Players;

namespace Example
{
    /// <summary>
    /// The host's player list, in memory: a new player is signed in to E6 before it is added.
    /// </summary>
    public class PlayerDataSource : IPlayerDataSource
    {
        private readonly List<Player> players = new List<Player>();
        private readonly object locker = new object();

        public event Action DataChanged;
        public event Action<Player> PlayerAdded;
        public event Action<Player> PlayerDeleted;
        /// <summary>
        /// This host never changes a player once added.
        /// </summary>
        public event Action<Player> PlayerUpdated { add { } remove { } }

        /// <summary>
        /// The message shown to the user when the last Add failed to sign the player in to E6.
        /// </summary>
        public string LastError { get; private set; }

        public IDisposable Lock(out IReadOnlyList<Player> list)
        {
            Monitor.Enter(locker);
            list = players.ToArray();
            return new Unlock(locker);
        }

        /// <summary>
        /// This host has no Foresight sign-in of its own: players come with their Foresight token.
        /// </summary>
        AddPlayerResult IPlayerDataSource.Add(PlayerData newPlayer)
        {
            return AddPlayerResult.FSXLoginFailed;
        }

        public AddPlayerResult Add(PlayerData newPlayer, string foresightToken)
        {
            var player = new Player(newPlayer, foresightToken);
            lock (locker)
            {
                if (player.E6UserType == E6UserType.Full && players.Any(p => p.E6UserType == E6UserType.Full && string.Equals(p.E6FullUserEmail.SafeTrim(), player.E6FullUserEmail.SafeTrim(), StringComparison.OrdinalIgnoreCase)))
                    return AddPlayerResult.E6EmailAlreadyExistsLocally;
                if (player.E6UserType == E6UserType.Limited && players.Any(p => p.E6UserType == E6UserType.Limited && p.E6LimitedUserPhoneNumber == player.E6LimitedUserPhoneNumber))
                    return AddPlayerResult.E6PhoneNumberAlreadyExistsLocally;
            }
            if (!player.E6Upsert(out string error))
            {
                LastError = error;
                return AddPlayerResult.E6UpsertFailed;
            }
            lock (locker) players.Add(player);
            PlayerAdded?.Invoke(player);
            DataChanged?.Invoke();
            return AddPlayerResult.Success;
        }

        public bool Remove(Player player)
        {
            lock (locker)
            {
                if (!players.Remove(player)) return false;
            }
            PlayerDeleted?.Invoke(player);
            DataChanged?.Invoke();
            return true;
        }

        public void Dispose()
        {
        }

        private sealed class Unlock : IDisposable
        {
            private readonly object locker;

            public Unlock(object locker)
            {
                this.locker = locker;
            }

            public void Dispose()
            {
                Monitor.Exit(locker);
            }
        }
    }
}
