/*
 * Declares five states; Normal is 0, so default(CollisionEffectState) is Normal.
 */
namespace Dalrovo.Zoing.GameUI
{
    public enum CollisionEffectState
    {
        Normal,
        Frozen,
        Burning,
        Evaporating,
        Fizzling
    }
}
