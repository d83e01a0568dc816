using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace LogicSim
{
    /// <summary>
    /// The canvas: holds the placed items, draws them on the grid, lets the mouse select, move,
    /// reshape, wire and click them, keeps their pins connected where they meet and simulates
    /// the circuit after each change.
    /// </summary>
    public class SimulatorControl : UserControl
    {
        private const int PinReach = 6;

        private List<CircuitItem> _items = new List<CircuitItem>();
        private int _lastTag;
        private CircuitItem _selectedItem;
        private Simulator _simulator = new Simulator();
        private bool _inInteractiveBox;

        // The press being dragged: the item, the handle moved alone (or null to move the whole
        // item), whether anything moved, and whether the item was clicked as an IInteractable;
        // for a new wire, the item whose pin it starts from.
        private CircuitItem _dragItem;
        private CircuitItem _pinItem;
        private Handle _dragHandle;
        private bool _moved;
        private bool _interacting;

        public SimulatorControl()
        {
            BackColor = Color.Black;
            DoubleBuffered = true;
        }

        /// <summary>
        /// Occurs when another item is selected, or none.
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Gets or sets whether an item's edit box is open on the canvas; the canvas then leaves
        /// the mouse and keyboard to it. Closing it simulates the circuit with what it set.
        /// </summary>
        public bool InInteractiveBox
        {
            get
            {
                return _inInteractiveBox;
            }
            set
            {
                _inInteractiveBox = value;
                if (!value)
                {
                    Simulate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the prototype whose clone the next click on the canvas places.
        /// </summary>
        internal CircuitItem ItemToPlace { get; set; }

        /// <summary>
        /// Gets the selected item, or null.
        /// </summary>
        internal CircuitItem SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            private set
            {
                if (_selectedItem == value)
                    return;
                _selectedItem = value;
                Invalidate();
                EventHandler h = SelectionChanged;
                if (h != null)
                {
                    h(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Gets the nearest grid point to <paramref name="p"/>.
        /// </summary>
        public static Point SnapPoint(Point p)
        {
            return new Point((int)Math.Round((double)p.X / Settings.GridSpacing) * Settings.GridSpacing,
                             (int)Math.Round((double)p.Y / Settings.GridSpacing) * Settings.GridSpacing);
        }

        /// <summary>
        /// Places <paramref name="item"/> on the canvas with a unique Tag, connects it and
        /// simulates.
        /// </summary>
        internal void AddItem(CircuitItem item)
        {
            item.Tag = item.GetType().Name + (++_lastTag);
            _items.Add(item);
            UpdateItem(item);
        }

        /// <summary>
        /// Finds what is at <paramref name="location"/>: a handle of the selected item, else a
        /// pin of an item other than a wire, else a handle or the body of the topmost item there.
        /// </summary>
        internal HitTestResult HitTest(Point location, out CircuitItem item)
        {
            item = SelectedItem;
            if (item != null && item.GetHandleAtCursor(location) != null)
                return HitTestResult.Handle;
            for (int i = _items.Count - 1; i >= 0; i--)
            {
                item = _items[i];
                if (item is Wire)
                    continue;
                foreach (Pin p in item.Pins)
                {
                    if (Math.Abs(p.Location.X - location.X) <= PinReach && Math.Abs(p.Location.Y - location.Y) <= PinReach)
                        return HitTestResult.Pin;
                }
            }
            using (Graphics g = CreateGraphics())
            {
                for (int i = _items.Count - 1; i >= 0; i--)
                {
                    item = _items[i];
                    HitTestResult result = item.HitTest(location, g);
                    if (result != HitTestResult.Nothing)
                        return result;
                }
            }
            item = null;
            return HitTestResult.Nothing;
        }

        /// <summary>
        /// Lays <paramref name="item"/> out again after it moved or was edited, connects its pins
        /// to the pins of other items on their points and disconnects them from the rest, then
        /// simulates.
        /// </summary>
        internal void UpdateItem(CircuitItem item)
        {
            item.SetPinLocations();
            item.CalculateBounds();
            foreach (Pin p in item.Pins)
            {
                foreach (CircuitItem other in _items)
                {
                    if (other == item)
                        continue;
                    foreach (Pin q in other.Pins)
                    {
                        if (q.Location == p.Location)
                        {
                            if (!p.ConnectedTo(q))
                                p.ConnectTo(q);
                        }
                        else if (q.ConnectedTo(p))
                            q.DisconnectFrom(p);
                    }
                }
            }
            Simulate();
        }

        /// <summary>
        /// Simulates the circuit and repaints it.
        /// </summary>
        internal void Simulate()
        {
            _simulator.Run(_items);
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (InInteractiveBox || e.Button != MouseButtons.Left)
                return;

            if (ItemToPlace != null)
            {
                // The clone's Handles[1] is at the origin: moving the whole item by the click
                // puts it on the snapped click point.
                CircuitItem placed = (CircuitItem)ItemToPlace.Clone();
                ItemToPlace = null;
                placed.StartDrag(0, 0);
                placed.DragItem(e.X, e.Y);
                AddItem(placed);
                SelectedItem = placed;
                return;
            }

            CircuitItem item;
            HitTestResult hit = HitTest(e.Location, out item);
            _dragItem = item;
            _dragHandle = null;
            _pinItem = null;
            _moved = false;
            _interacting = false;
            switch (hit)
            {
                case HitTestResult.Nothing:
                    SelectedItem = null;
                    return;
                case HitTestResult.Pin:
                    // A new wire from the pin, its far end following the mouse.
                    Wire wire = new Wire();
                    wire.Handles[0].Location = SnapPoint(e.Location);
                    wire.Handles[1].Location = wire.Handles[0].Location;
                    AddItem(wire);
                    _pinItem = item;
                    _dragItem = wire;
                    _dragHandle = wire.Handles[1];
                    SelectedItem = wire;
                    return;
                case HitTestResult.Handle:
                    _dragHandle = item.GetHandleAtCursor(e.Location);
                    break;
            }
            SelectedItem = item;
            item.StartDrag(e.X, e.Y);
            if (item is IInteractable)
            {
                _interacting = true;
                ((IInteractable)item).OnMouseDown(e.Button, ModifierKeys);
                Simulate();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (InInteractiveBox || _dragItem == null)
                return;

            Point[] before = GetHandleLocations(_dragItem);
            if (_dragHandle != null)
                _dragHandle.Location = SnapPoint(e.Location);
            else
                _dragItem.DragItem(e.X, e.Y);

            if (!before.SequenceEqual(GetHandleLocations(_dragItem)))
            {
                _moved = true;
                UpdateItem(_dragItem);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            CircuitItem item = _dragItem;
            _dragItem = null;
            if (!InInteractiveBox && item is Wire && item.Handles[0].Location == item.Handles[1].Location)
            {
                // A wire drawn without a length is dropped again: the click selects the item
                // whose pin it was.
                foreach (Pin p in item.Pins)
                {
                    foreach (Pin q in p.Connections.ToArray())
                    {
                        p.DisconnectFrom(q);
                    }
                }
                _items.Remove(item);
                SelectedItem = _pinItem;
                Simulate();
            }
            else if (!InInteractiveBox && item != null && _interacting)
            {
                IInteractable interactable = (IInteractable)item;
                interactable.OnMouseUp(e.Button, ModifierKeys);
                if (!_moved)
                    interactable.OnClick(e.Button, ModifierKeys);
                if (!InInteractiveBox)
                    Simulate();
            }
            // Raised once the release took effect, so handlers see the new values.
            base.OnMouseUp(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            for (int x = 0; x < Width; x += Settings.GridSpacing)
            {
                for (int y = 0; y < Height; y += Settings.GridSpacing)
                {
                    g.FillRectangle(Brushes.DimGray, x, y, 1, 1);
                }
            }

            foreach (CircuitItem item in _items)
            {
                item.Draw(g, ClientRectangle);
            }

            if (SelectedItem != null)
            {
                foreach (Handle h in SelectedItem.Handles)
                {
                    g.DrawRectangle(Pens.Yellow, h.X - 3, h.Y - 3, 6, 6);
                }
            }
        }

        private static Point[] GetHandleLocations(CircuitItem item)
        {
            Point[] locations = new Point[item.Handles.Count];
            for (int i = 0; i < locations.Length; i++)
            {
                locations[i] = item.Handles[i].Location;
            }
            return locations;
        }
    }
}
