using System;
using System.Drawing;

namespace LogicSim
{
    /// <summary>
    /// A point of an item that the user can grab and drag on the canvas.
    /// </summary>
    public class Handle
    {
        private Point _location;

        /// <summary>
        /// Occurs when the handle is moved.
        /// </summary>
        public event EventHandler LocationChanged;

        /// <summary>
        /// Gets or sets where the handle is on the canvas.
        /// </summary>
        public Point Location
        {
            get
            {
                return _location;
            }
            set
            {
                _location = value;
                EventHandler h = LocationChanged;
                if (h != null)
                {
                    h(this, new EventArgs());
                }
            }
        }

        public int X
        {
            get { return _location.X; }
        }

        public int Y
        {
            get { return _location.Y; }
        }
    }
}
