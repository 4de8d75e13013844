/*
 * Names completion actions; None is zero, so an unassigned value means None.
 */
namespace Dalrovo.Zoing.UI
{
    public enum GameCompletionAction
    {
        None = 0,
        Play,
        Replay,
        NextLevel,
        Quit
    }
}
