/*
 * Four orientations an item can take: up, down, left or right.
 */
namespace LogicSim
{
    public enum ItemOrientation
    {
        Up,
        Down,
        Left,
        Right
    }
}
