using System;
using System.ComponentModel;
using System.Drawing;

namespace LogicSim
{
    /// <summary>
    /// Base of the inputs and output probes: an arrow between two handles with a value text
    /// hung off Handles[1], shown in the item's radix.
    /// </summary>
    internal abstract class IOItem : CircuitItem
    {
        private int _Radix = 16;

        /// <summary>
        /// Gets or sets the radix the value is shown in and typed in: 2, 8, 10 or 16.
        /// </summary>
        [Category("Appearance")]
        [Description("The radix the value is shown and typed in: 2, 8, 10 or 16")]
        [Browsable(true)]
        public int Radix
        {
            get
            {
                return _Radix;
            }
            set
            {
                if (value != 2 && value != 8 && value != 10 && value != 16)
                    throw new ArgumentOutOfRangeException("value", "Radix must be 2, 8, 10 or 16");
                _Radix = value;
            }
        }

        /// <summary>
        /// Gets the rectangle of the value text, hung off Handles[1] on the side away from
        /// Handles[0] and measured with the GDI text size.
        /// </summary>
        /// <param name="dirX">X distance from Handles[0] to Handles[1]</param>
        /// <param name="dirY">Y distance from Handles[0] to Handles[1]</param>
        protected Rectangle CalcTextRect(int dirX, int dirY, string text, Font font, ItemOrientation orientation)
        {
            // The same alignments Input.Draw and Output.Draw compute from dirX and dirY.
            StringAlignment alignment, lineAlignment;
            if (dirX != 0)
            {
                alignment = (dirX < 0) ? StringAlignment.Far : StringAlignment.Near;
                lineAlignment = StringAlignment.Center;
            }
            else
            {
                alignment = StringAlignment.Center;
                lineAlignment = (dirY < 0) ? StringAlignment.Far : StringAlignment.Near;
            }
            return PlaceText(CalcTextSize(text, font, orientation), Handles[1].Location, alignment, lineAlignment);
        }

        /// <summary>
        /// Gets the rectangle of the value text placed at <paramref name="location"/> by the
        /// alignments of <paramref name="sf"/>, measured on <paramref name="g"/>.
        /// </summary>
        protected Rectangle CalcTextRect(Graphics g, string text, Font font, Point location, ItemOrientation orientation, StringFormat sf)
        {
            return PlaceText(CalcTextSize(g, text, orientation, font, sf), location, sf.Alignment, sf.LineAlignment);
        }

        protected override void CloneTo(CircuitItem ret)
        {
            base.CloneTo(ret);
            ((IOItem)ret).Radix = Radix;
        }

        /// <summary>
        /// Near puts the text's left or top edge at the location, Center its middle, Far its
        /// right or bottom edge.
        /// </summary>
        private static Rectangle PlaceText(Size size, Point location, StringAlignment alignment, StringAlignment lineAlignment)
        {
            return new Rectangle(location.X - Offset(size.Width, alignment), location.Y - Offset(size.Height, lineAlignment), size.Width, size.Height);
        }

        private static int Offset(int length, StringAlignment alignment)
        {
            if (alignment == StringAlignment.Center)
                return length / 2;
            if (alignment == StringAlignment.Far)
                return length;
            return 0;
        }
    }
}
