/*
 * SavedGame writes a ship's type as this name in its XML.
 */
namespace Dalrovo.Zoing.GameUI
{
    public enum ShipType
    {
        Hero,
        Ice,
        Fire
    }
}
