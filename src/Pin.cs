using System;
using System.Collections.Generic;
using System.Drawing;

namespace LogicSim
{
    public class Pin
    {
        #region Data Members

        // This represents the direction of this pin in the context of the circuit item it belongs to (and not in the 
        // context of a larger circuit)
        Direction direction;

        private static Tracer _trc = new Tracer("Pin");
        static Stack<Pin> ConnStack = new Stack<Pin>();
        static Stack<Pin> PinStack = new Stack<Pin>();

        // This uses the TriState values in the array to represent floating points (called 'Z'), logical 0, logical 1
        // (this can be switched about even more easily to support 3-state or 4-state systems)
        TriStateList _values;

        // Determines whether or not the name appears on the circuit item diagram
        bool showName;

        // Name used to show on the circuit diagram (not the name used in the overall circuit)
        string name;

        // Used to set the FrameworkElement.Tag of the displayed items (so such things as tooltips can be applied)
        string description;

        // Throws an event when the logical value of this pin has changed (which can only happen if it is an 'input'
        // pin) so the parent circuit item can evaluate its own logic to produce new output pin values (which, in
        // turn, would then inform those items further downstream)
        event EventHandler _valueChanged;

        // In the circuit-item context, this is the list of all other pins that connect to this one.  Our parent
        // takes this information and finds the circuit items themselves, which are wires and gates and wires and
        // more gates.
        List<Pin> connectedTo;

        // Which circuit item is the owner of this pin
        CircuitItem parent;

        // Where in the parent's client space this pin's connection point resides
        Point position;

        // To remember if there are any warnings about using this pin
        string warningText;

        #endregion


        #region CTOR(s)

        public Pin(string name, string description, int bits, Direction direction)
        {
            // Every bit starts floating (Z) until something drives it.
            _values = TriStateList.GetStateArray(bits, TriState.Z);
            Name = name;
            Description = description;
            Direction = direction;
            Connections = new List<Pin>();
        }

        #endregion


        #region Events

        public event EventHandler ValueChanged
        {
            add { _valueChanged += value; }
            remove { _valueChanged -= value; }
        }

        #endregion


        #region Public Properties

        public List<Pin> Connections
        {
            get { return connectedTo; }
            private set { connectedTo = value; }
        }
        // Used to set the FrameworkElement.Tag of the displayed items (so such things as tooltips can be applied)
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        // This represents the direction of this pin in the context of the circuit item it belongs to (and not in the 
        // context of a larger circuit)
        public Direction Direction
        {
            get { return direction; }
            set { direction = value; }
        }
        // Where in the parent's client space this pin's connection point resides
        public Point Location
        {
            get { return position; }
            set { position = value; }
        }
        // Name used to show on the circuit diagram (not the name used in the overall circuit)
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        // Which circuit item is the owner of this pin
        public CircuitItem Parent
        {
            get { return parent; }
            set { parent = value; }
        }
        public string QualifiedName
        {
            get
            {
                string qualName = Name;
                // For example, Tag "U1" and Name "A" give "U1.A". A null or empty Tag leaves the
                // bare name.
                if (Parent.Tag != null && Parent.Tag != String.Empty)
                {
                    qualName = Parent.Tag + "." + Name;
                }
                return qualName;
            }
        }
        // Determines whether or not the name appears on the circuit item diagram
        public bool ShowName
        {
            get { return showName; }
            set { showName = value; }
        }
        public string ValueAsString
        {
            get
            {
                return GetValueList();
            }
        }
        internal TriStateList Values
        {
            get { return _values; }
            set
            {
                WarningText = null;
                // If the input pin count doesn't match the new value, we can't apply it - warn the user instead
                if (value.Count > _values.Count)
                {
                    _values = TriStateList.GetStateArray(_values.Count, TriState.Warning);
                    WarningText = String.Format("Bus width does not match. Expected {0}, got {1}",
                                    _values.Count, value.Count);
                }
                else
                {
                    // Copy the next bits
                    for (int i = 0; i < _values.Count; i++)
                    {
                        if (i < value.Count)
                        {
                            _values[i] = value[i];
                        }
                        else
                        {
                            _values[i] = TriState.Warning;
                            WarningText = String.Format("Bus width does not match. Expected {0}, got {1}",
                                            _values.Count, value.Count);
                        }
                    }
                }
                // Raised on every assignment, mismatched ones included, so listeners also see the
                // Warning bits.
                OnValueChanged();
            }

        }
        // To remember if there are any warnings about using this pin
        public string WarningText
        {
            get { return warningText; }
            protected set { warningText = value; }
        }

        #endregion


        #region Internal Properties

        // This uses the TriState values in the array to represent floating points (called 'Z'), logical 0, logical 1
        // (this can be switched about even more easily to support 3-state or 4-state systems)
        internal virtual TriState this[int i]
        {
            get { return _values[i]; }
            set
            {
                // The event fires even when the bit is unchanged.
                _values[i] = value;
                OnValueChanged();
            }
        }

        #endregion


        #region Public Methods

        public void AutoSize(int newSize)
        {
            if (Parent is Wire)
            {
                foreach (Pin p in Parent.Pins)
                {
                    p._values = new TriStateList(newSize);
                }
            }
        }
        public bool ConnectedTo(Pin p)
        {
            return connectedTo.Contains(p);
        }
        public void ConnectTo(Pin pin)
        {
            // Links are kept symmetric and free of duplicates, so DisconnectFrom can remove each
            // side once.
            if (!connectedTo.Contains(pin))
                connectedTo.Add(pin);
            if (!pin.connectedTo.Contains(this))
                pin.connectedTo.Add(this);
            _trc.Debug("Connecting {0} to {1}", this.QualifiedName, pin.QualifiedName);

            // A wire on either side takes the width of the bus it now reaches
            AdjustWireSize();
            pin.AdjustWireSize();
        }
        public void DisconnectFrom(Pin pin)
        {
            // Both directions are unlinked before resizing so that FindConnectedLength no longer
            // walks through the removed link.
            Connections.Remove(pin);
            pin.Connections.Remove(this);

            // Have this pin cause its wire to adjust sizes
            _trc.Debug("Disconnecting {0} from {1}", this.QualifiedName, pin.QualifiedName);
            AdjustWireSize();

            // Have the other pin cause its wire to adjust sizes
            pin.AdjustWireSize();

            // First, do all the pins that are on this pin's parent
            foreach (Pin p in Parent.Pins)
            {
                p.AdjustWireSize();
            }
            // Next, do all the other pins that are on the edited pin's other end
            foreach (Pin p in pin.Connections)
            {
                p.AdjustWireSize();
            }
        }
        public void Resize(int newSize)
        {
            // Unlike AutoSize, this applies to every parent type.
            foreach (Pin p in Parent.Pins)
            {
                p._values = new TriStateList(newSize);

                // Wires already connected take the new width too
                foreach (Pin c in p.Connections)
                {
                    c.AdjustWireSize();
                }
            }
        }

        #endregion


        #region Overridden Methods

        public override bool Equals(object obj)
        {
            Pin p = obj as Pin;
            if (p == null)
                return false;
            else
                // Technically, the pin name only needs to be unique within the Parent's context, since we wouldn't want
                // one circuit item to have two pins sharing the same name (just as a matter of readability)
                return (p.Parent == this.Parent) && (p.Name == this.Name);
        }
        public override int GetHashCode()
        {
            // Pins are unique to the Circuit item that owns them, and so the name should be unique only to that
            // instance (this is especially helpful since there are many pins between all the circuit items
            // and all of them may well be named the same)
            return this.Parent.GetHashCode() ^ this.Name.GetHashCode();
        }
        public override string ToString()
        {
            return String.Format("Name = \"{0}\" Value = \"{1}\"", QualifiedName, GetValueList());
        }

        #endregion


        #region Implementation

        protected void AdjustWireSize()
        {
            // This is an exact type match, so subclasses of Wire are skipped here, while AutoSize
            // accepts them through "is".
            if (this.Parent.GetType() == typeof (Wire))
            {
                foreach (Pin p in Parent.Pins)
                {
                    // Each call resets every pin on the wire, so all pins end at the same width.
                    // Their previous values are discarded.
                    p.AutoSize(FindConnectedLength());
                }
            }
        }
        protected void OnValueChanged()
        {
            // Copying to a local first means a handler removed between the check and the call
            // cannot cause a null invocation.
            EventHandler handler = _valueChanged;
            if (handler != null)
                handler(this, new EventArgs());
        }

        // Walks the attached wires to see how big they need to be to handle the length of the attached wires
        private int FindConnectedLength()
        {
            // PinStack is static and shared by the whole walk. Pushing here and popping in finally
            // keeps it balanced across the early returns, and it marks the pins already on the
            // path so a loop of wires ends.
            PinStack.Push(this);
            try
            {
                foreach (Pin p in Connections)
                {
                    // The first non-wire connection decides the width. A wire connection is
                    // followed out through the first of its other pins not already on the path.
                    if (p.Parent.GetType() != typeof(Wire))
                        return p.Values.Count; // Found connection point

                    foreach (Pin wirePin in p.Parent.Pins)
                    {
                        if (wirePin != p && !PinStack.Contains(wirePin)) // No loops!
                        {
                            return wirePin.FindConnectedLength();
                        }
                    }
                }
            }
            finally
            {
                PinStack.Pop();
            }
            // Nothing beyond this point was found, so the pin keeps its current width.
            return Values.Count; // Found not-connected point (a wire end without connections, probably)
        }
        private string GetValueList()
        {
            return Values.ToString();
        }

        #endregion

    }
}
