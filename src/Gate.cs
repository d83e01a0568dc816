using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace LogicSim
{
    /// <summary>
    /// Base of the gates: input pins A, B, C… and the output pin Y, the floating-input rule,
    /// inverted inputs and open-collector output. Handles[0] is the centre of the input side and
    /// Handles[1] sits on the output pin.
    /// </summary>
    internal abstract class Gate : CircuitItem
    {
        private TriState _FloatingInputs = TriState.High;
        private int _Inputs;
        private bool[] _InvertedInputs = new bool[0];

        protected Gate()
            : base()
        {
            Handles.Add(new Handle());
            Handles.Add(new Handle());

            // Y is added first so the Inputs setter can read the bit width from a pin.
            Pins.Add(new Pin("Y", "Output", 1, Direction.Out));
            Inputs = 2;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the value a floating (Z) input bit reads: H, L or E.
        /// </summary>
        [Category("General")]
        [DisplayName("Floating Inputs")]
        [Description("The value an unconnected (Z) input bit reads: H, L or E")]
        public TriState FloatingInputs
        {
            get { return _FloatingInputs; }
            set { _FloatingInputs = value; }
        }

        /// <summary>
        /// Gets the height of the body, across the way the gate faces; it grows with Inputs so
        /// each input pin gets its own grid point.
        /// </summary>
        [Browsable(false)]
        public int Height
        {
            get { return (2 * (Inputs / 2) + 1) * Settings.GridSpacing; }
        }

        /// <summary>
        /// Gets or sets the number of inputs. Only the input pins are rebuilt; the other pins
        /// stay.
        /// </summary>
        [Category("General")]
        [Description("The number of inputs")]
        [RefreshProperties(RefreshProperties.All)]
        public virtual int Inputs
        {
            get
            {
                return _Inputs;
            }
            set
            {
                if (value < 1)
                    throw new ArgumentOutOfRangeException("value", "A gate needs at least one input");
                int bits = BitWidth;
                // The input pins come first in Pins, so the rest follow the old count of them.
                List<Pin> others = Pins.Skip(_Inputs).ToList();
                Pins.Clear();
                for (int i = 0; i < value; i++)
                {
                    Pins.Add(new Pin(InputName(i), "Input " + InputName(i), bits, Direction.In));
                }
                foreach (Pin p in others)
                {
                    Pins.Add(p);
                }
                Array.Resize(ref _InvertedInputs, value);
                _Inputs = value;
            }
        }

        /// <summary>
        /// Gets or sets, for each input, whether it is inverted (drawn with a bubble).
        /// </summary>
        [Category("General")]
        [DisplayName("Inverted Inputs")]
        [Description("Set an input to True to invert it")]
        public virtual bool[] InvertedInputs
        {
            get { return _InvertedInputs; }
            set { _InvertedInputs = value; }
        }

        /// <summary>
        /// Gets or sets whether an H output is left floating (Z), as an open collector does.
        /// </summary>
        [Category("General")]
        [DisplayName("Open Collector")]
        [Description("Set to True to let the output float (Z) instead of driving H")]
        public bool OpenCollector { get; set; }

        /// <summary>
        /// Gets the size of the body: Width along the way the gate faces, Height across it.
        /// </summary>
        [Browsable(false)]
        public Size Size
        {
            get { return new Size(Width, Height); }
        }

        /// <summary>
        /// Gets the length of the body along the way the gate faces.
        /// </summary>
        [Browsable(false)]
        public int Width
        {
            get { return 3 * Settings.GridSpacing; }
        }

        #endregion Properties

        public override Direction GetPinDataDirection(Pin p)
        {
            return p.Direction;
        }

        /// <summary>
        /// Gets the layout of the body from Handles[0], the orientation and the size.
        /// </summary>
        public GateLayout GetGateLayout()
        {
            return new GateLayout(Handles[0].Location, Orientation, Size);
        }

        /// <summary>
        /// A new gate faces Right.
        /// </summary>
        public override void SetDefaultHandleLocations()
        {
            Orientation = ItemOrientation.Right;
            Handles[0].Location = new Point(0, 0);
            SetPinLocations();
        }

        public override void SetPinLocations()
        {
            GateLayout l = GetGateLayout();
            int i = 0;
            foreach (Pair<Point, Point> input in l.InputLocations(Inputs, Size))
            {
                Pins[InputName(i++)].Location = input.B;
            }
            Pins["Y"].Location = l.Output2;
            // The body hangs off Handles[0]; Handles[1] follows the output pin.
            Handles[1].Location = l.Output2;
        }

        protected override void CloneTo(CircuitItem ret)
        {
            Gate gate = (Gate)ret;
            gate.Inputs = Inputs;
            gate.InvertedInputs = (bool[])InvertedInputs.Clone();
            gate.FloatingInputs = FloatingInputs;
            gate.OpenCollector = OpenCollector;
            base.CloneTo(ret);
        }

        /// <summary>
        /// Draws a pin without a bubble.
        /// </summary>
        protected void DrawPin(Graphics g, Pen p, Pen bubblePen, Point point1, Point point2)
        {
            DrawPin(g, p, bubblePen, point1, point2, false);
        }

        /// <summary>
        /// Gets input <paramref name="i"/>'s values with the floating rule applied, inverted when
        /// the input is.
        /// </summary>
        protected TriStateList FloatInput(int i)
        {
            TriStateList values = FloatInput(Pins[InputName(i)].Values);
            return InvertedInputs[i] ? ~values : values;
        }

        /// <summary>
        /// Replaces the floating (Z) bits of <paramref name="values"/> by the Floating Inputs
        /// rule.
        /// </summary>
        protected TriStateList FloatInput(TriStateList values)
        {
            if (FloatingInputs == TriState.High)
                return TriStateList.FloatHigh(values);
            if (FloatingInputs == TriState.Low)
                return TriStateList.FloatLow(values);
            if (FloatingInputs == TriState.Error)
                return TriStateList.FloatError(values);
            return values;
        }

        /// <summary>
        /// Gets the values the output drives: an open collector leaves its H bits floating.
        /// </summary>
        protected TriStateList OpenCollectorOutput(TriStateList values)
        {
            return OpenCollector ? TriStateList.OpenCollector(values) : values;
        }

        private static string InputName(int i)
        {
            return ((char)('A' + i)).ToString();
        }
    }
}
