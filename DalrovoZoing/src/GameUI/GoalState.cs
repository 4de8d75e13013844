/*
 * Goal plays a sound and swells when changed from Pending to Achieved.
 */
namespace Dalrovo.Zoing.GameUI
{
    public enum GoalState
    {
        Pending,
        Achieved
    }
}
