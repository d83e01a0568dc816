/*
 * Names what a hit test found: nothing, a handle, the bounds or a pin.
 */
namespace LogicSim
{
    public enum HitTestResult
    {
        Nothing,
        Handle,
        Bounds,
        Pin
    }
}
