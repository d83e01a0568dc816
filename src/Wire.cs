using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace LogicSim
{
    /// <summary>
    /// A line between two handles with a pin on each end. It carries the value of the net it is
    /// part of, and takes the width of the bus it is connected to.
    /// </summary>
    internal class Wire : CircuitItem
    {
        public Wire()
            : base()
        {
            Handles.Add(new Handle());
            Handles.Add(new Handle());

            Pins.Add(new Pin("A", "End A", 1, Direction.Both));
            Pins.Add(new Pin("B", "End B", 1, Direction.Both));
        }

        /// <summary>
        /// A strip 8 pixels wide along the line.
        /// </summary>
        public override Region HitTestRegion
        {
            get
            {
                GraphicsPath gp = new GraphicsPath();

                double angle = GetAngle(Handles[0].Location, Handles[1].Location);
                int offsetX = (int)(Math.Sin(angle) * 4);
                int offsetY = -(int)(Math.Cos(angle) * 4);

                gp.AddPolygon(new Point[] { new Point(Handles[0].X + offsetX, Handles[0].Y + offsetY),
                                            new Point(Handles[1].X + offsetX, Handles[1].Y + offsetY),
                                            new Point(Handles[1].X - offsetX, Handles[1].Y - offsetY),
                                            new Point(Handles[0].X - offsetX, Handles[0].Y - offsetY) });
                return new Region(gp);
            }
        }

        public override void CalculateBounds()
        {
            Rectangle r = Rectangle.FromLTRB(Math.Min(Handles[0].X, Handles[1].X), Math.Min(Handles[0].Y, Handles[1].Y),
                                             Math.Max(Handles[0].X, Handles[1].X), Math.Max(Handles[0].Y, Handles[1].Y));
            r.Inflate(4, 4);
            Bounds = r;
        }

        public override object Clone()
        {
            Wire w = new Wire();
            base.CloneTo(w);
            return w;
        }

        public override void Draw(Graphics g, Rectangle region)
        {
            Pen p = Error ? Settings.ErrorColorPen : GetStatePen(Pins[0].Values);
            g.DrawLine(p, Handles[0].Location, Handles[1].Location);

            base.Draw(g, region);
        }

        /// <summary>
        /// A wire has no logic of its own: its pins carry the value of their net.
        /// </summary>
        public override void Evaluate()
        {
        }

        public override Direction GetPinDataDirection(Pin p)
        {
            return Direction.Both;
        }

        public override void SetPinLocations()
        {
            Pins[0].Location = Handles[0].Location;
            Pins[1].Location = Handles[1].Location;
        }
    }
}
