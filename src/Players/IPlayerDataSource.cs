/*
 * Disposable player store. Lock hands out the current list with an IDisposable to dispose after
 * reading; events report changes, and Add returns an AddPlayerResult.
 */
namespace PRIBEVIO.E6.Players
{
    using System;
    using System.Collections.Generic;

    public interface IPlayerDataSource : IDisposable
    {
        IDisposable Lock(out IReadOnlyList<Player> players);
        event Action DataChanged;
        event Action<Player> PlayerAdded;
        event Action<Player> PlayerDeleted;
        event Action<Player> PlayerUpdated;
        AddPlayerResult Add(PlayerData newPlayer);
    }
}
