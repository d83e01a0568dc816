/*
 * A buffer with an extra output-enable pin OE. Evaluate passes the floated A value through OE's
 * ControlValue before OpenCollectorOutput writes Y. Draw adds a short OE lead from a grid-snapped
 * point on the top edge to the triangle's slanted side, and the hit region and Bounds come from
 * the same triangle that Draw outlines.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace LogicSim
{
    class TristateBuffer : Buffer
    {
        /// <summary>
        /// OE is sized from BitWidth as it stands when the constructor runs.
        /// </summary>
        public TristateBuffer()
            : base()
        { Pins.Add(new Pin("OE", "Input", this.BitWidth, Direction.In)); }

        /// <summary>
        /// Places OE half of l.Area.Width from Top1 (for Right and Down) or from Top2 (for Left and
        /// Up). It moves in X for Left and Right and in Y for Up and Down, then snaps the point
        /// with SimulatorControl.SnapPoint. An Orientation outside the four cases snaps (0, 0).
        /// </summary>
        Point GetEnablePinLocation()
        {
            Buffer.BufferLayout l = GetBufferLayout();
            int x = 0, y = 0;
            switch(Orientation)
            {
                case ItemOrientation.Right:
                    x = l.Top1.X + (l.Area.Width/2);
                    y = l.Top1.Y;
                    break;
                case ItemOrientation.Left:
                    x = l.Top2.X + (l.Area.Width / 2);
                    y = l.Top2.Y;
                    break;
                case ItemOrientation.Down:
                    x = l.Top1.X;
                    y = l.Top1.Y + (l.Area.Width / 2);
                    break;
                case ItemOrientation.Up:
                    x = l.Top2.X;
                    y = l.Top2.Y + (l.Area.Width / 2);
                    break;
            }
            return SimulatorControl.SnapPoint(new Point(x, y));
        }

        public override void SetPinLocations()
        {
            base.SetPinLocations();
            
            // OE is placed after the base pins, from the layout that is current at the time.
            Pins["OE"].Location = GetEnablePinLocation();
        }
        

        public override Region HitTestRegion
        {
            get
            {
                Buffer.BufferLayout l = GetBufferLayout();
                GraphicsPath gp = new GraphicsPath();
                // The hit triangle is the drawn one, its tip at l.Output1 in every orientation.
                gp.AddLines(new Point[]{l.Top1, 
                                                        l.Output1,
                                                        l.Bottom1,
                                                        l.Top1});
                // Closed, so that libgdiplus (Mono) fills the region as GDI+ does an open figure.
                gp.CloseFigure();
                return new Region(gp);
            }
        }

        public override void CalculateBounds()
        {
            GraphicsPath gp = new GraphicsPath();

            gp.AddRectangles(HitTestRegion.GetRegionScans(new Matrix()));

            // Bounds is the rounded box of the region's scan rectangles, so it matches the
            // triangle.
            Bounds = Rectangle.Round(gp.GetBounds());
        }

        public override object Clone()
        {
            TristateBuffer t = new TristateBuffer();

            base.CloneTo(t);

            return t;
        }

        public override void Evaluate()
        {
            // A is floated before ControlValue applies OE to it, and the result passes through
            // OpenCollectorOutput last.
            Pins["Y"].Values = OpenCollectorOutput(Pins["OE"].Values.ControlValue(FloatInput(Pins["A"].Values)));
        }

        public override void Draw(Graphics g, Rectangle region)
        {
            Buffer.BufferLayout l = GetBufferLayout();

            Pen itemPen = Settings.ItemColorPen, statePen;
            statePen = GetStatePen(Pins["A"].Values);

            // Draw the input and output pins
            DrawPin(g, statePen, itemPen, l.Input1, l.Input2);
            statePen = GetStatePen(Pins["Y"].Values);
            DrawPin(g, statePen, itemPen, l.Output1, l.Output2);

            // Calculate enable pin location
            Point enablePoint = GetEnablePinLocation();
            // enablePoint2 keeps one coordinate of the snapped point and takes the other from the
            // line Top1 to Output1 at that point, so the OE lead stops on the triangle's slanted
            // side.
            Point enablePoint2 = enablePoint;
            switch(Orientation)
            {
                case ItemOrientation.Left:
                case ItemOrientation.Right:
                    enablePoint2.Y = (int)GetYCoord(enablePoint.X, l.Top1, l.Output1);
                    break;
                case ItemOrientation.Up:
                case ItemOrientation.Down:
                    enablePoint2.X = (int)GetXCoord(enablePoint.Y, l.Top1, l.Output1);
                    break;
            }
            statePen = GetStatePen(Pins["OE"].Values);
            DrawPin(g, statePen, itemPen, enablePoint, enablePoint2);

            // Draw the shape of a buffer
            g.DrawLines(itemPen, new Point[]{   l.Top1, 
                                                l.Output1,
                                                l.Bottom1,
                                                l.Top1});

            // Gate-level items are drawn last, over the triangle.
            base.Draw(g, region);
        }
    }
}
