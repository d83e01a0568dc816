using System.Drawing;

namespace LogicSim
{
    public interface IEditable
    {
        /// <summary>
        /// Handles the user can grab to manipulate the item.
        /// </summary>
        HandleList Handles { get; }
        // Mouse moves mid drag
        void DragItem(int x, int y);
        /// <summary>
        /// Returns the handle under the point, used when a hit lands on a handle.
        /// </summary>
        Handle GetHandleAtCursor(Point location);
        // Did we manipulate the Bounds, a Pin or a Handle?
        HitTestResult HitTest(Point location, Graphics g);
        // Mouse down (bounds=select, handle=manipulate, pin=connect)
        void StartDrag(int x, int y);
    }
}
