/*
 * Declares three members, numbered 0 to 2 in declared order.
 */
namespace Dalrovo.Zoing
{
    public enum AdUnit
    {
        StartScreen,
        Pause,
        ScoreSummary
    }
}
