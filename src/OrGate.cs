/*
 * Draws, hit-tests and evaluates a multi-input OR gate whose geometry all comes from
 * GetGateLayout. Draw builds the curved input edge, flattens it so that CalculateIntersectionPoint
 * can walk its segments, and stops each input pin where it meets the curve. HitTestRegion builds
 * the clickable shape, and CalculateBounds derives Bounds from that shape, so the two follow the
 * same layout. Evaluate folds every input with | before OpenCollectorOutput, and NorGate inherits
 * these helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace LogicSim
{
    class OrGate : Gate
    {
        public OrGate()
            : base()
        {

        }

        /// <summary>
        /// Builds a new Region on each read from a closed path made of the top line, a 180-degree
        /// arc starting at l.Angle inside l.ArcArea, the bottom line, and the straight side line in
        /// place of the curved input edge.
        /// </summary>
        public override Region HitTestRegion
        {
            get
            {
                GraphicsPath gp = new GraphicsPath();
                GateLayout l = GetGateLayout();

                gp.AddLine(l.Top1.X, l.Top1.Y, l.Top2.X, l.Top2.Y);

                gp.AddArc(l.ArcArea, l.Angle, 180);
                
                gp.AddLine(l.Bottom1.X, l.Bottom1.Y, l.Bottom2.X, l.Bottom2.Y);
                gp.AddLine(l.Side1.X, l.Side1.Y, l.Side2.X, l.Side2.Y);
                
                // Closed, so that libgdiplus (Mono) fills the region as GDI+ does an open figure.
                gp.CloseFigure();
                return new Region(gp);
            }
        }

        /// <summary>
        /// Turns the hit-test region into its scan rectangles under an identity Matrix, gathers
        /// them into a path and rounds the path's bounding box, so Bounds covers the area that
        /// HitTestRegion reports.
        /// </summary>
        public override void CalculateBounds()
        {
            GraphicsPath gp = new GraphicsPath();

            gp.AddRectangles(HitTestRegion.GetRegionScans(new Matrix()));

            Bounds = Rectangle.Round(gp.GetBounds());
        }

        public override object Clone()
        {
            OrGate og = new OrGate();

            base.CloneTo(og);

            return og;
        }

        public override void Draw(Graphics g, Rectangle region)
        {
            Pen statePen;
            Pen itemPen = Settings.ItemColorPen;

            GateLayout l = GetGateLayout();
            Point[] edgePoints = GetEdgeBezierPoints(l.Side1, l.Side2);
            GraphicsPath edgePath = new GraphicsPath();
            edgePath.AddBezier(edgePoints[0], edgePoints[1], edgePoints[2], edgePoints[3]);


            List<Pair<Point, Point>> inputLocations = l.InputLocations(Inputs, base.Size).ToList();

            // Closing and flattening turn the curve into straight segments in PathPoints, and
            // CalculateIntersectionPoint interpolates along those segments.
            edgePath.CloseFigure();
            edgePath.Flatten();

            int i = 0;
            foreach (Pair<Point, Point> points in inputLocations)
            {
                // Input i is bound to the pin named by the letter 'A' + i, so the third input
                // reads pin C; InvertedInputs uses the same index.
                statePen = GetStatePen(Pins[((char)('A' + i)).ToString()].Values);
                // points.A is moved onto the curved edge so that the pin line ends at the curve
                // rather than at the straight layout point.
                Point collisionPoint = CalculateIntersectionPoint(edgePath, points.A);
                DrawPin(g, statePen, itemPen, collisionPoint, points.B, InvertedInputs[i]);
                i++;
            }
            edgePath.Dispose();

            // An infinite region set with Replace clears any clip on g before the outline is
            // drawn, and the region is disposed once SetClip has been called.
            Region r = new Region();

            r.MakeInfinite();

            g.SetClip(r, System.Drawing.Drawing2D.CombineMode.Replace);
            r.Dispose();

            statePen = GetStatePen(Pins["Y"].Values);
            DrawPin(g, statePen, itemPen, l.Output1, l.Output2);
            g.DrawLine(itemPen, l.Top1.X, l.Top1.Y, l.Top2.X, l.Top2.Y);
            Point[] arcPoints = GetArcBezierPoints(l);
            g.DrawBezier(itemPen, arcPoints[0], arcPoints[1], arcPoints[2], arcPoints[3]);
            g.DrawBezier(itemPen, arcPoints[4], arcPoints[5], arcPoints[6], arcPoints[7]);
            g.DrawLine(itemPen, l.Bottom1.X, l.Bottom1.Y, l.Bottom2.X, l.Bottom2.Y);
            g.DrawBezier(itemPen, edgePoints[0], edgePoints[1], edgePoints[2], edgePoints[3]);

            // Gate.Draw runs last, after the outline is painted.
            base.Draw(g, region);
        }

        public override void Evaluate()
        {
            // Folding starts from input 0 rather than from an identity value, so a one-input gate
            // passes FloatInput(0) straight through.
            TriStateList output = FloatInput(0);

            for (int i = 1; i < Inputs; i++)
            {
                output |= FloatInput(i);
            }

            Pins["Y"].Values = OpenCollectorOutput(output);
        }

        /// <summary>
        /// Returns where the line through a meets the flattened edge. For Left and Right it scans
        /// consecutive PathPoints for the first pair c1, c2 with c1.Y &lt;= a.Y &lt;= c2.Y and
        /// returns the X on that segment at a.Y; Up and Down do the same on X. When no pair
        /// matches, c and d stay PointF.Empty and a is returned unchanged.
        /// </summary>
        protected Point CalculateIntersectionPoint(GraphicsPath clipPath, Point a)
        {
            PointF c = PointF.Empty;
            PointF d = PointF.Empty;

            for (int i = 0; i < clipPath.PathPoints.Length - 1; i++)
            {
                PointF c1 = clipPath.PathPoints[i];
                PointF c2 = clipPath.PathPoints[i + 1];

                if (Orientation == ItemOrientation.Left || Orientation == ItemOrientation.Right)
                {
                    if ((c1.Y <= a.Y && a.Y <= c2.Y) || (c1.Y <= a.Y && a.Y <= c2.Y))
                    {
                        c = c1;
                        d = c2;
                        break;
                    }
                }
                else
                {
                    if ((c1.X <= a.X && a.X <= c2.X) || (c1.X <= a.X && a.X <= c2.X))
                    {
                        c = c1;
                        d = c2;
                        break;
                    }
                }
            }

            if (c == PointF.Empty && d == PointF.Empty)
            {
                return a;
            }
            else
            {
                if (Orientation == ItemOrientation.Left || Orientation == ItemOrientation.Right)
                {
                    return new Point((int)GetXCoord(a.Y, c, d), a.Y);
                }
                else
                {
                    return new Point(a.X, (int)GetYCoord(a.X, c, d));
                }
            }
        }

        protected void DrawBaseItems(Graphics g, Rectangle region)
        {
            base.Draw(g, region);
        }

        /// <summary>
        /// Gives the two cubic Beziers of the pointed front, using indices 0 to 3 and 4 to 7. Each
        /// curve's last two points are equal and both curves end at the tip. For Right with r = (0,
        /// 0, 40, 30) the points are (0,0),(20,0),(40,15),(40,15) and
        /// (0,30),(20,30),(40,15),(40,15). Up and Down run from the left and right of r to its
        /// bottom middle instead. Returns null for an Orientation outside the four cases.
        /// </summary>
        protected Point[] GetArcBezierPoints(GateLayout l)
        {
            Rectangle r = Rectangle.Empty;

            switch (Orientation)
            {
                case ItemOrientation.Right:
                    r = Rectangle.FromLTRB(l.Top2.X, l.Top2.Y, l.ArcArea.Right, l.ArcArea.Bottom);

                    // With an odd r.Height the two tips can differ by one pixel: with r.Y at 0 and
                    // a height of 31, r.Y + 15 is 15 while r.Bottom - 15 is 16.
                    return new Point[] { new Point(r.X, r.Y), new Point(r.X + (r.Width / 2), r.Top), 
                        new Point(r.Right, r.Y + (r.Height / 2)), new Point(r.Right, r.Y + (r.Height / 2)), 
                        new Point(r.X, r.Bottom), new Point(r.X + (r.Width / 2), r.Bottom), 
                        new Point(r.Right, r.Bottom - (r.Height / 2)), new Point(r.Right, r.Bottom - (r.Height / 2))
                    };
                case ItemOrientation.Left:
                    r = Rectangle.FromLTRB(l.Top2.X, l.Top2.Y, l.ArcArea.Left, l.ArcArea.Bottom);

                    return new Point[] { new Point(r.X, r.Y), new Point(r.X + (r.Width / 2), r.Top), 
                        new Point(r.Right, r.Y + (r.Height / 2)), new Point(r.Right, r.Y + (r.Height / 2)), 
                        new Point(r.X, r.Bottom), new Point(r.X + (r.Width / 2), r.Bottom), 
                        new Point(r.Right, r.Bottom - (r.Height / 2)), new Point(r.Right, r.Bottom - (r.Height / 2))
                    };
                case ItemOrientation.Down:
                    r = Rectangle.FromLTRB(l.Top2.X, l.Top2.Y, l.ArcArea.Right, l.ArcArea.Bottom);
                    return new Point[] {
                        new Point(r.Left, r.Y), new Point(r.Left, r.Y + (r.Height/2)),
                        new Point(r.Left + (r.Width/2), r.Bottom), new Point(r.Left + (r.Width/2), r.Bottom),
                        new Point(r.Right, r.Y), new Point(r.Right, r.Y + (r.Height/2)),
                        new Point(r.Right - (r.Width / 2), r.Bottom), new Point(r.Right - (r.Width/2), r.Bottom)
                };
                case ItemOrientation.Up:
                    r = Rectangle.FromLTRB(l.Top2.X, l.Top2.Y, l.ArcArea.Right, l.ArcArea.Top);
                    return new Point[] {
                        new Point(r.Left, r.Y), new Point(r.Left, r.Y + (r.Height/2)),
                        new Point(r.Left + (r.Width/2), r.Bottom), new Point(r.Left + (r.Width/2), r.Bottom),
                        new Point(r.Right, r.Y), new Point(r.Right, r.Y + (r.Height/2)),
                        new Point(r.Right - (r.Width / 2), r.Bottom), new Point(r.Right - (r.Width/2), r.Bottom)
                };
            }
            return null;
        }

        /// <summary>
        /// Gives the four Bezier points of the curved input edge from point1 to point2. edgeOffset
        /// is one eighth of the span, and the inner control points sit one offset off the edge line
        /// and two offsets along it. For Right with (0,0) and (0,40), the offset is 5 and the
        /// points are (0,0),(5,10),(5,30),(0,40). The formulas expect point1 to have the smaller Y
        /// for Left and Right, or the smaller X for Up and Down.
        /// </summary>
        protected Point[] GetEdgeBezierPoints(Point point1, Point point2)
        {
            int edgeOffset;

            switch (Orientation)
            {
                case ItemOrientation.Right:
                    edgeOffset = (int)(Math.Abs(point1.Y - point2.Y) / 8.0f);
                    return new Point[] { new Point(point1.X, point1.Y), 
                                new Point(point1.X + edgeOffset, point1.Y + (edgeOffset * 2)),
                                new Point(point2.X + edgeOffset, point2.Y - (edgeOffset * 2)),
                                new Point (point2.X, point2.Y) };
                case ItemOrientation.Left:
                    edgeOffset = (int)(Math.Abs(point1.Y - point2.Y) / 8.0f);
                    return new Point[] { new Point(point1.X, point1.Y), 
                                new Point(point1.X - edgeOffset, point1.Y + (edgeOffset * 2)),
                                new Point(point2.X - edgeOffset, point2.Y - (edgeOffset * 2)),
                                new Point (point2.X, point2.Y) };
                case ItemOrientation.Down:
                    edgeOffset = (int)(Math.Abs(point1.X - point2.X) / 8.0f);
                    return new Point[] { new Point(point1.X, point1.Y), 
                                new Point(point1.X + (edgeOffset * 2), point1.Y + edgeOffset),
                                new Point(point2.X - (edgeOffset * 2), point2.Y + edgeOffset),
                                new Point (point2.X, point2.Y) };
                case ItemOrientation.Up:
                    edgeOffset = (int)(Math.Abs(point1.X - point2.X) / 8.0f);
                    return new Point[] { new Point(point1.X, point1.Y), 
                                new Point(point1.X + (edgeOffset * 2), point1.Y - edgeOffset),
                                new Point(point2.X - (edgeOffset * 2), point2.Y - edgeOffset),
                                new Point (point2.X, point2.Y) };
            }
            return null;
        }
    }
}
