/*
 * Each of these twelve callback kinds has a same-named payload class in Callbacks, so adding a
 * kind here pairs with adding its class there.
 */
namespace PRIBEVIO.E6.RangeAPI.MessagesFromE6
{
    public enum CallbackTypes
    {
        PlayerAddedToRoster,
        PlayerRemovedFromRoster,
        ModeOfPlaySet,
        CourseSelected,
        GameStarted,
        SessionClosed,
        SetupForShot,
        ShotStarted,
        ShotCompleted,
        SimulatorLocked,
        ReportPostGameData,
        ReportArrivedAtMainMenus
    }
}
