/*
 * Items expose settable Bounds, can recompute them, and draw within a given region.
 */
using System.Drawing;

namespace LogicSim
{
    public interface IDrawable
    {
        Rectangle Bounds { get; set; }
        void CalculateBounds();
        void Draw(Graphics g, Rectangle region);
    }
}
