/*
 * Four rotation settings whose integer values are 0, 90, -90 and 180.
 */
namespace DisplayBoard.Core
{
    public enum Rotation
    {
        None = 0,
        Right = 90,
        Left = - 90,
        UpsideDown = 180,
    };
}
