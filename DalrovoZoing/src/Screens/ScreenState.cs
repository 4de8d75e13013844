/*
 * Phases of a screen: board entrance stages, main play, postgame, and exiting.
 */
namespace Dalrovo.Zoing.Screens
{
    public enum ScreenState
    {
        EntranceStart,
        EntrancePoles,
        EntranceWalls,
        EntranceGoals,
        EntranceShips,
        EntranceFinish,
        Main,
        Postgame,
        Exit,
        Exited
    }
}
