/*
 * Models a bus splitter: one multi-bit input pin feeding a chosen number of output pins, where
 * each output carries a list of input bits. The Outputs setter owns the pin list. It rebuilds
 * every output pin and then the input pin from Mapping and the input width, and raises
 * OutputsChanged. BitWidth and the mapping property descriptor both re-run that setter after
 * changing state, and Evaluate copies input bits into each output by the mapping. The drawing
 * direction comes from where the two handles sit relative to each other, and SetPinLocations and
 * DrawOutputs work out the same branch geometry so pins land where their lines are drawn. A
 * property grid filter adds one editable row per mapping, converted to and from comma-separated
 * bit numbers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;

namespace LogicSim
{
    /// <summary>
    /// Handle 0 is the output end, where the bar or the row of branches sits; handle 1 is where the
    /// input pin is placed.
    /// </summary>
    internal class BusSplitter : CircuitItem
    {
        /// <summary>
        /// The input pin must exist before Outputs is set, because the setter reads BitWidth
        /// through Pins["I"].
        /// </summary>
        public BusSplitter()
            : base()
        {
            Pins.Add(new Pin("I", "Bus Input", 8, Direction.Both));

            // Traced with the 8-bit input: outputs 0 to 6 each get width 1 and the mappings [1] to
            // [7]. bitsLeft ends at 1, so bit 8 is left unmapped, and the input pin is re-added
            // last with width 8.
            Outputs = 7;

            // Two handles are needed: GetOrientation compares them, and SetPinLocations uses the
            // first as the output point and the second as the input pin's location.
            Handles.Add(new Handle());
            Handles.Add(new Handle());

            OutputOrientation = ItemOrientation.Right;

            // Only the first handle is placed here, four grid spacings along X.
            Handles[0].Location = new Point(Settings.GridSpacing * 4, 0);
        }

        /// <summary>
        /// Holds the requested output count; Pins and Mapping are rebuilt to match on every
        /// assignment.
        /// </summary>
        private int _Outputs;
        [Category("General")]
        [Browsable(true)]
        [Description("Number of output pins for the splitter")]
        [DisplayName("Outputs")]
        [RefreshProperties(RefreshProperties.All)]
        public int Outputs
        {
            get { return _Outputs; }
            // Assigning the current value again is how other members rebuild the pins. Every set
            // clears Pins, so pin objects taken from the list earlier are no longer in it.
            set
            {
                _Outputs = value;
                int oldCount = 0;
                // On first use the array is allocated with empty slots. Later, Array.Resize keeps
                // the first entries up to the smaller of the old and new lengths. Shrinking drops
                // the tail, and growing leaves null slots at or past oldCount, which the loop
                // fills.
                if (Mapping == null)
                    Mapping = new List<int>[value];
                else
                {
                    oldCount = Mapping.Length;
                    System.Array.Resize(ref _Mapping, value);
                }

                // The width must be read before Pins.Clear, since BitWidth looks up the input pin
                // that the clear removes.
                int bits = BitWidth;
                this.Pins.Clear();
                // bitsLeft counts the input bits not yet claimed by earlier outputs, taken in pin
                // order.
                int bitsLeft = bits;
                for (int i = 0; i < value; i++)
                {
                    // A new output asks for one bit while any remain, otherwise none. A kept
                    // output asks for as many bits as its mapping lists.
                    int defCount = 0;
                    if (bitsLeft > 0)
                        defCount = 1;
                    if (i < oldCount)
                    {
                        defCount = Mapping[i].Count;
                    }
                    else
                    {
                        Mapping[i] = new List<int>();
                        // A new output takes the next unassigned bit, counted from 1, while bits
                        // remain. With 8 bits and 3 already used, the new entry is [4].
                        Mapping[i].AddRange(Enumerable.Range(bits - bitsLeft + 1, defCount));
                    }
                    // Clamping keeps the total of the output widths within the input width. With 4
                    // bits and kept mappings of sizes 3 and 3, the pins get widths 3 and 1, and
                    // bitsLeft reaches 0.
                    if (defCount > bitsLeft)
                        defCount = bitsLeft;
                    // Outputs are added first so that Pins[i] is output i, as Evaluate and
                    // SetPinLocations index them. The names run O0, O1 and so on.
                    this.Pins.Add(new Pin("O" + i.ToString(), "Output " + i.ToString(), defCount, Direction.Both));
                    bitsLeft -= defCount;
                }
                // The input goes back in last, with the width read before the clear.
                this.Pins.Add(new Pin("I", "Bus Input", bits, Direction.Both));

                // Raised after every set, including the constructor's and each rebuild triggered
                // from BitWidth or from a mapping edit.
                OnOutputsChanged();
            }
        }

        public event EventHandler OutputsChanged;
        /// <summary>
        /// The null check skips the call when nothing has subscribed, as is always the case during
        /// the constructor.
        /// </summary>
        protected void OnOutputsChanged()
        {
            if (OutputsChanged != null)
                OutputsChanged(this, new EventArgs());
        }

        /// <summary>
        /// The width is the number of values the input pin holds.
        /// </summary>
        public override int BitWidth
        {
            get
            {
                return Pins["I"].Values.Count;
            }
            set
            {
                // Resize gives every pin the new width; rebuilding the outputs as the Outputs
                // setter does gives them back the widths of what they map.
                Pins["I"].Resize(value);
                // The mappings are kept and only the pin widths are recomputed. Shrinking the
                // default splitter from 8 bits to 4 leaves outputs 0 to 3 at width 1 and outputs 4
                // to 6 at width 0, since bitsLeft is used up after output 3.
                Outputs = Outputs;
            }
        }

        /// <summary>
        /// Requests for a type descriptor filter get a new filter bound to this splitter, which
        /// adds the per-output mapping rows; the base resolves every other service type.
        /// </summary>
        protected override object GetService(Type serviceType)
        {
            if (serviceType == typeof(ITypeDescriptorFilterService))
            {
                return new ExpandMappingPropertiesFilterService(this);
            }
            else return base.GetService(serviceType);
        }

        /// <summary>
        /// Requested direction for the outputs. It is stored as given; SetPinLocations and
        /// DrawOutputs turn a request pointing back toward the input into the line's own direction.
        /// </summary>
        private ItemOrientation _OutputOrientation;
        [DisplayName("Output Orientation")]
        [Category("General")]
        [Description("Direction outputs will face.")]
        [Browsable(true)]
        public ItemOrientation OutputOrientation
        {
            get { return _OutputOrientation; }
            // Setting it moves no pins; the new direction shows once SetPinLocations and Draw next
            // run.
            set { _OutputOrientation = value; }
        }

        /// <summary>
        /// One list per output of 1-based input bit numbers. The list order is the order of that
        /// output's values, and nothing here stops a bit from appearing in several lists or more
        /// than once.
        /// </summary>
        private List<int>[] _Mapping;
        [Browsable(false)]
        public List<int>[] Mapping
        {
            get { return _Mapping; }
            // Outside code changes single entries through the array the getter returns, as the
            // property descriptor does, rather than replacing the array.
            protected set { _Mapping = value; }
        }

        public override Region HitTestRegion
        {
            get
            {
                // Lines are regionless: the splitter is hit only at its handles.
                Region r = new Region();
                r.MakeEmpty();
                return r;
            }
        }

        public override void CalculateBounds()
        {
            //lines are regionless
        }

        /// <summary>
        /// The clone starts as a fresh splitter with the constructor's 8-bit input and 7 outputs,
        /// and is then passed to CloneTo.
        /// </summary>
        public override object Clone()
        {
            BusSplitter clone = new BusSplitter();
            base.CloneTo(clone);
            return clone;
        }

        /// <summary>
        /// Each output's values are built new on every call, one per mapping entry. For input
        /// values [a, b, c, d] and mapping [4, 2], the output is [d, b].
        /// </summary>
        public override void Evaluate()
        {
            TriStateList input = Pins["I"].Values;
            for (int i = 0; i < Outputs; i++)
            {
                // Bit n is the input's n-th value, counted from 1 as its value string reads. A
                // bit the input does not have reads as Warning.
                TriStateList output = new TriStateList();
                foreach (int bit in Mapping[i])
                {
                    // The range check turns bit 0, negative bits and bits past the input's current
                    // width into Warning instead of an index error.
                    output.Add(bit >= 1 && bit <= input.Count ? input[bit - 1] : TriState.Warning);
                }
                // Pins[i] is output i because the Outputs setter adds the outputs before the input
                // pin.
                Pins[i].Values = output;
            }
        }

        /// <summary>
        /// Every pin this class creates is Direction.Both, and the pin's own flag is returned
        /// unchanged.
        /// </summary>
        public override Direction GetPinDataDirection(Pin p)
        {
            return p.Direction;
        }

        /// <summary>
        /// Places the input pin on the second handle and the output pins around the first. The
        /// orientation fix-up, the cross test and the row arithmetic repeat DrawOutputs step for
        /// step. A change to one must be made in the other too, or the drawn branches will no
        /// longer meet their pins.
        /// </summary>
        public override void SetPinLocations()
        {
            Pins["I"].Location = Handles[1].Location;
            Point p1, p2;
            ItemOrientation orientation = GetOrientation();
            ItemOrientation outputOrientation = OutputOrientation;
            // A requested direction opposite to the line becomes the line's own direction. For
            // example, a line running Left with outputs set to Right fans out Left.
            if (orientation == ItemOrientation.Left && outputOrientation == ItemOrientation.Right)
                outputOrientation = ItemOrientation.Left;
            else if (orientation == ItemOrientation.Right && outputOrientation == ItemOrientation.Left)
                outputOrientation = ItemOrientation.Right;
            else if (orientation == ItemOrientation.Up && outputOrientation == ItemOrientation.Down)
                outputOrientation = ItemOrientation.Up;
            else if (orientation == ItemOrientation.Down && outputOrientation == ItemOrientation.Up)
                outputOrientation = ItemOrientation.Down;
            // cross means the outputs continue along the line's axis. The pins then stand in a
            // column across the line at the first handle, fed by branches from a bar one grid
            // back. Otherwise the outputs leave sideways and the pins sit along the line.
            bool cross = false;
            if ((orientation == ItemOrientation.Up || orientation == ItemOrientation.Down) &&
                (outputOrientation == ItemOrientation.Up || outputOrientation == ItemOrientation.Down))
            {
                cross = true;
            }
            if ((orientation == ItemOrientation.Left || orientation == ItemOrientation.Right) &&
                (outputOrientation == ItemOrientation.Left || outputOrientation == ItemOrientation.Right))
            {
                cross = true;
            }

            // outputs becomes twice the bar's half-length in grid steps. 7 gives 6, then 5, and 5
            // / 2 = 2 steps each side; 8 gives 7 and 3 steps each side; 0, 1 and 2 all give 0.
            int outputs = Outputs;
            if (outputs % 2 == 1)
                outputs--;
            outputs--;
            if (outputs < 0)
                outputs = 0;
            if (cross)
            {
                //line 1      0        1        2
                //line 2          0        1        2
                int baseAddX = 0;
                int baseAddY = 0;
                // Row 0 lies one step beyond the bar's end. With 7 outputs the base is three steps
                // before the first handle, while the bar ends two steps before it.
                baseAddX = Handles[0].X - ((outputs / 2) + 1) * Settings.GridSpacing;
                baseAddY = Handles[0].Y - ((outputs / 2) + 1) * Settings.GridSpacing;
                foreach (int i in Enumerable.Range(0, Outputs))
                {
                    // pinRow is the pin's row and barRow is the row where the branch meets the bar.
                    // With 7 outputs the pins lie on rows -3 to +3 around the handle, and the bar
                    // rows are -2,-1,0,0,0,+1,+2, so the outer branches slant inward. With 8
                    // outputs pinRow skips the handle row, giving pins on -4 to -1 and +1 to +4. A
                    // single output sits on the handle row.
                    int pinRow = i, barRow = i;
                    if (this.Outputs > 1)
                    {
                        if (this.Outputs % 2 == 0)
                        {
                            if (i < this.Outputs / 2)
                                barRow++;
                            if (i >= this.Outputs / 2)
                                pinRow++;
                        }
                        else
                        {
                            if (i < this.Outputs / 2)
                                barRow++;
                            if (i > this.Outputs / 2)
                                barRow--;
                        }
                    }
                    else
                    {
                        barRow++;
                        pinRow++;
                    }
                    // p1 is the branch's end on the bar and p2 its pin end. Only p2 is used here,
                    // while DrawOutputs draws from p1 to p2.
                    switch (outputOrientation)
                    {
                        case ItemOrientation.Right:
                            p1 = new Point(Handles[0].X - Settings.GridSpacing, baseAddY + barRow * Settings.GridSpacing);
                            p2 = new Point(Handles[0].X, baseAddY + pinRow * Settings.GridSpacing);
                            break;
                        case ItemOrientation.Left:
                            p1 = new Point(Handles[0].X + Settings.GridSpacing, baseAddY + barRow * Settings.GridSpacing);
                            p2 = new Point(Handles[0].X, baseAddY + pinRow * Settings.GridSpacing);
                            break;
                        case ItemOrientation.Down:
                            p1 = new Point(baseAddX + barRow * Settings.GridSpacing, Handles[0].Y - Settings.GridSpacing);
                            p2 = new Point(baseAddX + pinRow * Settings.GridSpacing, Handles[0].Y);
                            break;
                        case ItemOrientation.Up:
                            p1 = new Point(baseAddX + barRow * Settings.GridSpacing, Handles[0].Y + Settings.GridSpacing);
                            p2 = new Point(baseAddX + pinRow * Settings.GridSpacing, Handles[0].Y);
                            break;
                        default:
                            p1 = Point.Empty;
                            p2 = Point.Empty;
                            break;
                    }
                    Pins[i].Location = p2;
                }
            }
            else
            {
                // In the sideways layout the line points are one grid apart, starting Outputs / 2
                // steps before the first handle. With 3 outputs they start one step before it.
                int baseAddX = Handles[0].X - (Outputs / 2) * Settings.GridSpacing;
                int baseAddY = Handles[0].Y - (Outputs / 2) * Settings.GridSpacing;
                // Each pin sits one grid to the chosen side and one row nearer the first handle
                // than its line point. Facing Up, output i's pin is at row i - 1 from the base, so
                // with 3 outputs the pins lie 2, 1 and 0 steps above the first handle.
                if (orientation == ItemOrientation.Up)
                {
                    //line 0   1   2
                    foreach (int i in Enumerable.Range(0, Outputs))
                    {
                        // p1 stays Point.Empty only when outputOrientation is neither of the two
                        // sideways directions.
                        p1 = Point.Empty;
                        if (outputOrientation == ItemOrientation.Left)
                        {
                            p1 = new Point(Handles[0].X - Settings.GridSpacing, baseAddY + (i - 1) * Settings.GridSpacing);
                        }
                        else if (outputOrientation == ItemOrientation.Right)
                        {
                            p1 = new Point(Handles[0].X + Settings.GridSpacing, baseAddY + (i - 1) * Settings.GridSpacing);
                        }
                        Pins[i].Location = p1;
                    }
                }
                else if (orientation == ItemOrientation.Down)
                {
                    //line    0   1   2
                    foreach (int i in Enumerable.Range(0, Outputs))
                    {
                        // Facing Down the offset is i + 1, which moves each pin one row past its
                        // line point toward the first handle, since that handle lies below the
                        // input here.
                        p1 = Point.Empty;
                        if (outputOrientation == ItemOrientation.Left)
                        {
                            p1 = new Point(Handles[0].X - Settings.GridSpacing, baseAddY + (i + 1) * Settings.GridSpacing);
                        }
                        else if (outputOrientation == ItemOrientation.Right)
                        {
                            p1 = new Point(Handles[0].X + Settings.GridSpacing, baseAddY + (i + 1) * Settings.GridSpacing);
                        }
                        Pins[i].Location = p1;
                    }
                }
                else if (orientation == ItemOrientation.Left)
                {
                    //line 0 1 2
                    foreach (int i in Enumerable.Range(0, Outputs))
                    {
                        // Facing Left the pins shift one column left of their line points, toward
                        // the first handle; in the last branch, facing Right, they shift one
                        // column right.
                        p1 = Point.Empty;
                        if (outputOrientation == ItemOrientation.Up)
                        {
                            p1 = new Point(baseAddX + (i - 1) * Settings.GridSpacing, Handles[0].Y - Settings.GridSpacing);
                        }
                        else if (outputOrientation == ItemOrientation.Down)
                        {
                            p1 = new Point(baseAddX + (i - 1) * Settings.GridSpacing, Handles[0].Y + Settings.GridSpacing);
                        }
                        Pins[i].Location = p1;
                    }
                }
                else
                {
                    //line    0 1 2
                    foreach (int i in Enumerable.Range(0, Outputs))
                    {
                        p1 = Point.Empty;
                        if (outputOrientation == ItemOrientation.Up)
                        {
                            p1 = new Point(baseAddX + (i + 1) * Settings.GridSpacing, Handles[0].Y - Settings.GridSpacing);
                        }
                        else if (outputOrientation == ItemOrientation.Down)
                        {
                            p1 = new Point(baseAddX + (i + 1) * Settings.GridSpacing, Handles[0].Y + Settings.GridSpacing);
                        }
                        Pins[i].Location = p1;
                    }
                }
            }
        }

        /// <summary>
        /// Draws the input line, then the output branches, and calls the base last.
        /// </summary>
        public override void Draw(Graphics g, Rectangle region)
        {
            // The input line stops one grid short of the first handle, on the side facing the
            // second handle. In the crossed layout that end lands on the bar, which DrawOutputs
            // places one grid back from the first handle.
            Point p1 = Handles[0].Location;
            switch (GetOrientation())
            {
                case ItemOrientation.Up:
                    p1.Y += Settings.GridSpacing;
                    break;
                case ItemOrientation.Down:
                    p1.Y -= Settings.GridSpacing;
                    break;
                case ItemOrientation.Left:
                    p1.X += Settings.GridSpacing;
                    break;
                case ItemOrientation.Right:
                    p1.X -= Settings.GridSpacing;
                    break;
            }
            // The pen is chosen from the input's values, so the line shows the bus state.
            g.DrawLine(CircuitItem.GetStatePen(Pins["I"].Values), Handles[1].Location, p1);

            DrawOutputs(g);
            base.Draw(g, region);
        }

        /// <summary>
        /// Draws the same geometry that SetPinLocations uses for placement.
        /// </summary>
        protected void DrawOutputs(Graphics g)
        {
            Point p1, p2;
            ItemOrientation orientation = GetOrientation();
            ItemOrientation outputOrientation = OutputOrientation;
            if (orientation == ItemOrientation.Left && outputOrientation == ItemOrientation.Right)
                outputOrientation = ItemOrientation.Left;
            else if (orientation == ItemOrientation.Right && outputOrientation == ItemOrientation.Left)
                outputOrientation = ItemOrientation.Right;
            else if (orientation == ItemOrientation.Up && outputOrientation == ItemOrientation.Down)
                outputOrientation = ItemOrientation.Up;
            else if (orientation == ItemOrientation.Down && outputOrientation == ItemOrientation.Up)
                outputOrientation = ItemOrientation.Down;
            bool cross = false;
            if ((orientation == ItemOrientation.Up || orientation == ItemOrientation.Down) &&
                (outputOrientation == ItemOrientation.Up || outputOrientation == ItemOrientation.Down))
            {
                cross = true;
            }
            if ((orientation == ItemOrientation.Left || orientation == ItemOrientation.Right) &&
                (outputOrientation == ItemOrientation.Left || outputOrientation == ItemOrientation.Right))
            {
                cross = true;
            }

            int outputs = Outputs;
            if (outputs % 2 == 1)
                outputs--;
            outputs--;
            if (outputs < 0)
                outputs = 0;
            if (cross)
            {
                //line 1      0        1        2
                //line 2          0        1        2
                int baseAddX = 0;
                int baseAddY = 0;
                // The bar uses the item colour rather than a state pen. It spans outputs / 2 steps
                // each side of the first handle, one grid back toward the input.
                switch (outputOrientation)
                {
                    case ItemOrientation.Left:
                        g.DrawLine(Settings.ItemColorPen, Handles[0].X + Settings.GridSpacing,
                            Handles[0].Y - (outputs / 2) * Settings.GridSpacing,
                            Handles[0].X + Settings.GridSpacing,
                            Handles[0].Y + (outputs / 2) * Settings.GridSpacing);
                        break;
                    case ItemOrientation.Right:
                        g.DrawLine(Settings.ItemColorPen, Handles[0].X - Settings.GridSpacing,
                            Handles[0].Y - (outputs / 2) * Settings.GridSpacing,
                            Handles[0].X - Settings.GridSpacing,
                            Handles[0].Y + (outputs / 2) * Settings.GridSpacing);
                        break;
                    case ItemOrientation.Up:
                        g.DrawLine(Settings.ItemColorPen,
                            Handles[0].X - (outputs / 2) * Settings.GridSpacing, Handles[0].Y + Settings.GridSpacing,
                            Handles[0].X + (outputs / 2) * Settings.GridSpacing, Handles[0].Y + Settings.GridSpacing);
                        break;
                    case ItemOrientation.Down:
                        g.DrawLine(Settings.ItemColorPen,
                            Handles[0].X - (outputs / 2) * Settings.GridSpacing,
                            Handles[0].Y - Settings.GridSpacing,
                            Handles[0].X + (outputs / 2) * Settings.GridSpacing,
                            Handles[0].Y - Settings.GridSpacing);
                        break;
                }
                baseAddX = Handles[0].X - ((outputs / 2) + 1) * Settings.GridSpacing;
                baseAddY = Handles[0].Y - ((outputs / 2) + 1) * Settings.GridSpacing;
                foreach (int i in Enumerable.Range(0, Outputs))
                {
                    int pinRow = i, barRow = i;
                    if (this.Outputs > 1)
                    {
                        if (this.Outputs % 2 == 0)
                        {
                            if (i < this.Outputs / 2)
                                barRow++;
                            if (i >= this.Outputs / 2)
                                pinRow++;
                        }
                        else
                        {
                            if (i < this.Outputs / 2)
                                barRow++;
                            if (i > this.Outputs / 2)
                                barRow--;
                        }
                    }
                    else
                    {
                        barRow++;
                        pinRow++;
                    }
                    switch (outputOrientation)
                    {
                        case ItemOrientation.Right:
                            p1 = new Point(Handles[0].X - Settings.GridSpacing, baseAddY + barRow * Settings.GridSpacing);
                            p2 = new Point(Handles[0].X, baseAddY + pinRow * Settings.GridSpacing);
                            break;
                        case ItemOrientation.Left:
                            p1 = new Point(Handles[0].X + Settings.GridSpacing, baseAddY + barRow * Settings.GridSpacing);
                            p2 = new Point(Handles[0].X, baseAddY + pinRow * Settings.GridSpacing);
                            break;
                        case ItemOrientation.Down:
                            p1 = new Point(baseAddX + barRow * Settings.GridSpacing, Handles[0].Y - Settings.GridSpacing);
                            p2 = new Point(baseAddX + pinRow * Settings.GridSpacing, Handles[0].Y);
                            break;
                        case ItemOrientation.Up:
                            p1 = new Point(baseAddX + barRow * Settings.GridSpacing, Handles[0].Y + Settings.GridSpacing);
                            p2 = new Point(baseAddX + pinRow * Settings.GridSpacing, Handles[0].Y);
                            break;
                        default:
                            p1 = Point.Empty;
                            p2 = Point.Empty;
                            break;
                    }
                    // Each branch runs from its bar row to its pin and takes its colour from that
                    // output's values.
                    g.DrawLine(CircuitItem.GetStatePen(Pins[i].Values), p1, p2);
                }
            }
            else
            {
                // baseAddX2 and baseAddY2 mark the far end of the segment that carries the
                // branches, Outputs / 2 steps past the first handle.
                int baseAddX = Handles[0].X - (Outputs / 2) * Settings.GridSpacing;
                int baseAddX2 = Handles[0].X + (Outputs / 2) * Settings.GridSpacing;
                int baseAddY = Handles[0].Y - (Outputs / 2) * Settings.GridSpacing;
                int baseAddY2 = Handles[0].Y + (Outputs / 2) * Settings.GridSpacing;
                if (orientation == ItemOrientation.Up)
                {
                    //line 0   1   2
                    foreach (int i in Enumerable.Range(0, Outputs))
                    {
                        p1 = Point.Empty;
                        if (outputOrientation == ItemOrientation.Left)
                        {
                            p1 = new Point(Handles[0].X - Settings.GridSpacing, baseAddY + (i - 1) * Settings.GridSpacing);
                        }
                        else if (outputOrientation == ItemOrientation.Right)
                        {
                            p1 = new Point(Handles[0].X + Settings.GridSpacing, baseAddY + (i - 1) * Settings.GridSpacing);
                        }
                        // Unlike the crossed layout, p1 is the pin end here and p2 is the point on
                        // the line at row i from the base.
                        p2 = new Point(Handles[0].X, baseAddY + i * Settings.GridSpacing);
                        g.DrawLine(CircuitItem.GetStatePen(Pins[i].Values), p1, p2);
                    }
                    // This segment along the first handle's column spans every branch's line
                    // point. It is drawn after the branches, with the input's pen.
                    g.DrawLine(CircuitItem.GetStatePen(Pins["I"].Values), Handles[0].X, baseAddY2, Handles[0].X, baseAddY);
                }
                else if (orientation == ItemOrientation.Down)
                {
                    //line    0   1   2
                    foreach (int i in Enumerable.Range(0, Outputs))
                    {
                        p1 = Point.Empty;
                        if (outputOrientation == ItemOrientation.Left)
                        {
                            p1 = new Point(Handles[0].X - Settings.GridSpacing, baseAddY + (i + 1) * Settings.GridSpacing);
                        }
                        else if (outputOrientation == ItemOrientation.Right)
                        {
                            p1 = new Point(Handles[0].X + Settings.GridSpacing, baseAddY + (i + 1) * Settings.GridSpacing);
                        }
                        p2 = new Point(Handles[0].X, baseAddY + i * Settings.GridSpacing);
                        g.DrawLine(CircuitItem.GetStatePen(Pins[i].Values), p1, p2);
                    }
                    g.DrawLine(CircuitItem.GetStatePen(Pins["I"].Values), Handles[0].X, baseAddY, Handles[0].X, baseAddY2);
                }
                else if (orientation == ItemOrientation.Left)
                {
                    //line 0 1 2
                    foreach (int i in Enumerable.Range(0, Outputs))
                    {
                        p1 = Point.Empty;
                        if (outputOrientation == ItemOrientation.Up)
                        {
                            p1 = new Point(baseAddX + (i - 1) * Settings.GridSpacing, Handles[0].Y - Settings.GridSpacing);
                        }
                        else if (outputOrientation == ItemOrientation.Down)
                        {
                            p1 = new Point(baseAddX + (i - 1) * Settings.GridSpacing, Handles[0].Y + Settings.GridSpacing);
                        }
                        p2 = new Point(baseAddX + i * Settings.GridSpacing, Handles[0].Y);
                        g.DrawLine(CircuitItem.GetStatePen(Pins[i].Values), p1, p2);
                    }
                    g.DrawLine(CircuitItem.GetStatePen(Pins["I"].Values), baseAddX2, Handles[0].Y, baseAddX, Handles[0].Y);
                }
                else
                {
                    //line    0 1 2
                    foreach (int i in Enumerable.Range(0, Outputs))
                    {
                        p1 = Point.Empty;
                        if (outputOrientation == ItemOrientation.Up)
                        {
                            p1 = new Point(baseAddX + (i + 1) * Settings.GridSpacing, Handles[0].Y - Settings.GridSpacing);
                        }
                        else if (outputOrientation == ItemOrientation.Down)
                        {
                            p1 = new Point(baseAddX + (i + 1) * Settings.GridSpacing, Handles[0].Y + Settings.GridSpacing);
                        }
                        p2 = new Point(baseAddX + i * Settings.GridSpacing, Handles[0].Y);
                        g.DrawLine(CircuitItem.GetStatePen(Pins[i].Values), p1, p2);
                    }
                    g.DrawLine(CircuitItem.GetStatePen(Pins["I"].Values), baseAddX, Handles[0].Y, baseAddX2, Handles[0].Y);
                }
            }

        }
        /// <summary>
        /// Classifies the handle pair by its larger gap: vertical when the Y gap is strictly
        /// larger, otherwise horizontal, so a 45-degree or zero-length line counts as horizontal.
        /// Up and Left mean the first handle has the smaller Y or X. For example, a first handle at
        /// (40, 0) and a second at (0, 10) give gaps of 40 over 10, so the line is horizontal and
        /// Right.
        /// </summary>
        private ItemOrientation GetOrientation()
        {
            ItemOrientation orientation;
            if (Math.Abs(Handles[0].Location.X - Handles[1].Location.X) < Math.Abs(Handles[0].Location.Y - Handles[1].Location.Y))
            {
                if (Handles[0].Y < Handles[1].Y)
                    orientation = ItemOrientation.Up;
                else
                    orientation = ItemOrientation.Down;
            }
            else
            {
                if (Handles[0].X < Handles[1].X)
                    orientation = ItemOrientation.Left;
                else
                    orientation = ItemOrientation.Right;
            }
            return orientation;
        }

        /// <summary>
        /// Property grid filter that adds one row per Mapping entry before the base filter runs.
        /// </summary>
        protected class ExpandMappingPropertiesFilterService : CircuitItem.ExpandPinsFilterService
        {
            public ExpandMappingPropertiesFilterService(BusSplitter component)
                : base(component)
            {
                this._component = component;
            }

            public override bool FilterProperties(System.ComponentModel.IComponent component, System.Collections.IDictionary properties)
            {
                var c = (BusSplitter)component;
                // Keys are 1-based, so Values1 edits Mapping[0]. The count is read at filter time
                // and follows the current Outputs.
                for (int i = 0; i < c.Mapping.Length; i++)
                {
                    properties.Add("Values" + (i + 1), new MappingItemPropertyDescriptor("Values" + (i + 1), i));
                }
                return base.FilterProperties(component, properties);
            }
        }

        /// <summary>
        /// Lets a mapping list be shown and typed as a comma-separated string of bit numbers.
        /// </summary>
        protected class MappingItemTypeConverter : System.ComponentModel.CollectionConverter
        {
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                if (sourceType == typeof(string))
                {
                    return true;
                }
                return base.CanConvertFrom(context, sourceType);
            }

            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                if (destinationType == typeof(string))
                {
                    return true;
                }
                return base.CanConvertTo(context, destinationType);
            }

            public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
            {
                if (value is string)
                {
                    // Entries may be separated by a comma with or without one following space, so
                    // "1, 3,5" gives [1, 3, 5]. Any piece that is not an integer, including the
                    // empty piece from "1,,2", makes int.Parse throw.
                    var pieces = ((string)value).Split(new string[] { ", ", "," }, StringSplitOptions.None);
                    var bits = new List<int>();
                    foreach (var piece in pieces)
                        bits.Add(int.Parse(piece));
                    return bits;
                }
                return base.ConvertFrom(context, culture, value);
            }

            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
            {
                if (destinationType == typeof(string))
                {
                    // Writes each number followed by a comma and a space, then removes the last
                    // separator. [1, 3] gives "1, 3", which ConvertFrom reads back unchanged.
                    var bits = (List<int>)value;
                    var sb = new System.Text.StringBuilder();
                    foreach(var bit in bits)
                    {
                        sb.Append(bit);
                        sb.Append(", ");
                    }
                    sb.Remove(sb.Length - 2, 2);
                    return sb.ToString();
                }
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }

        /// <summary>
        /// Exposes one Mapping entry as a grid row labelled "Pin n" under Pin Mapping, edited
        /// through MappingItemTypeConverter. Its numbering is 1-based, so "Pin 1" is output O0.
        /// </summary>
        protected class MappingItemPropertyDescriptor : PropertyDescriptor
        {
            int _index;

            public MappingItemPropertyDescriptor(string name, int index)
                : base(name, new Attribute[] { new DescriptionAttribute("Bits on Pin " + (index + 1)),
                    new DisplayNameAttribute("Pin " + (index + 1)),
                    new CategoryAttribute("Pin Mapping"),
                    new TypeConverterAttribute(typeof(MappingItemTypeConverter))})
            {
                this._index = index;
            }

            /// <summary>
            /// No reset is offered, and ResetValue does nothing.
            /// </summary>
            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override Type ComponentType
            {
                get { return typeof(List<int>); }
            }

            /// <summary>
            /// Returns the list held in Mapping itself, so changes made to it in place reach the
            /// splitter without the rebuild that SetValue performs.
            /// </summary>
            public override object GetValue(object component)
            {
                var c = (BusSplitter)component;
                return c.Mapping[_index];
            }

            public override bool IsReadOnly
            {
                get { return false; }
            }

            public override Type PropertyType
            {
                get { return typeof(List<int>); }
            }

            public override void ResetValue(object component)
            {
            }

            public override void SetValue(object component, object value)
            {
                var c = (BusSplitter)component;
                // The outputs are rebuilt so their widths follow the Mapping counts.
                c.Mapping[_index] = (List<int>)value;
                // Assigning Outputs to itself re-runs the setter, which also raises
                // OutputsChanged.
                c.Outputs = c.Outputs;
            }

            /// <summary>
            /// Reports no value to persist for these rows.
            /// </summary>
            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }
        }
    }
}
