using System;
using System.ComponentModel;
using System.Drawing;

namespace LogicSim
{
    /// <summary>
    /// Base of the tristate buffer and inverter: a gate with the single input A and the output
    /// Y, drawn as a triangle.
    /// </summary>
    internal abstract class Buffer : Gate
    {
        protected Buffer()
            : base()
        {
            Inputs = 1;
        }

        [Browsable(false)]
        public override int Inputs
        {
            get { return base.Inputs; }
            set { base.Inputs = value; }
        }

        [Browsable(false)]
        public override bool[] InvertedInputs
        {
            get { return base.InvertedInputs; }
            set { base.InvertedInputs = value; }
        }

        /// <summary>
        /// Gets the layout of the triangle from Handles[0] and the orientation.
        /// </summary>
        public BufferLayout GetBufferLayout()
        {
            return new BufferLayout(Handles[0].Location, Orientation);
        }

        public override void SetPinLocations()
        {
            BufferLayout l = GetBufferLayout();
            Pins["A"].Location = l.Input2;
            Pins["Y"].Location = l.Output2;
            Handles[1].Location = l.Output2;
        }

        /// <summary>
        /// Where the parts of a buffer lie for one orientation: the input pin at Handles[0], the
        /// square body Area one grid step past it, the triangle's tip at the far side of Area and
        /// the output pin one grid step past the tip.
        /// </summary>
        internal class BufferLayout
        {
            public BufferLayout(Point origin, ItemOrientation orientation)
            {
                int g = Settings.GridSpacing;

                Input1 = GateLayout.Place(origin, orientation, g, 0);
                Input2 = origin;
                Top1 = GateLayout.Place(origin, orientation, g, -g);
                Top2 = GateLayout.Place(origin, orientation, 3 * g, -g);
                Bottom1 = GateLayout.Place(origin, orientation, g, g);
                Output1 = GateLayout.Place(origin, orientation, 3 * g, 0);
                Output2 = GateLayout.Place(origin, orientation, 4 * g, 0);

                Point corner = GateLayout.Place(origin, orientation, 3 * g, g);
                Area = Rectangle.FromLTRB(Math.Min(Top1.X, corner.X), Math.Min(Top1.Y, corner.Y),
                                          Math.Max(Top1.X, corner.X), Math.Max(Top1.Y, corner.Y));
            }

            /// <summary>
            /// The square the triangle fills, two grid steps a side.
            /// </summary>
            public Rectangle Area { get; private set; }

            /// <summary>
            /// The back corner on the side away from Top1.
            /// </summary>
            public Point Bottom1 { get; private set; }

            /// <summary>
            /// Input1 to Input2: the input line from the back to the pin.
            /// </summary>
            public Point Input1 { get; private set; }

            public Point Input2 { get; private set; }

            /// <summary>
            /// Output1 to Output2: the output line from the tip to the pin.
            /// </summary>
            public Point Output1 { get; private set; }

            public Point Output2 { get; private set; }

            /// <summary>
            /// The back corner on the top (or left) side.
            /// </summary>
            public Point Top1 { get; private set; }

            /// <summary>
            /// The corner of Area on the tip side next to Top1.
            /// </summary>
            public Point Top2 { get; private set; }
        }
    }
}
