/*
 * Renders and evaluates a NOR gate by reusing OrGate's outline geometry, its edge intersection and
 * its OR-style folding of inputs, then complementing the folded value before it reaches the Y pin.
 * Clone copies the shared gate state through CloneTo into a fresh NorGate.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace LogicSim
{
    class NorGate : OrGate
    {
        public override object Clone()
        {
            NorGate ng = new NorGate();

            base.CloneTo(ng);

            return ng;
        }

        public override void Draw(Graphics g, System.Drawing.Rectangle region)
        {
            Pen statePen;
            Pen itemPen = Settings.ItemColorPen;

            GateLayout l = GetGateLayout();
            Point[] edgePoints = GetEdgeBezierPoints(l.Side1, l.Side2);
            GraphicsPath edgePath = new GraphicsPath();
            edgePath.AddBezier(edgePoints[0], edgePoints[1], edgePoints[2], edgePoints[3]);

            List<Pair<Point, Point>> inputLocations = l.InputLocations(Inputs, base.Size).ToList();

            edgePath.CloseFigure();
            edgePath.Flatten();
            int i = 0;

            foreach (Pair<Point, Point> points in inputLocations)
            {
                statePen = GetStatePen(Pins[((char)('A' + i)).ToString()].Values);
                Point collisionPoint = CalculateIntersectionPoint(edgePath, points.A);
                
                DrawPin(g, statePen, itemPen, collisionPoint, points.B, InvertedInputs[i]);
                i++;
            }
            edgePath.Dispose();

            statePen = GetStatePen(Pins["Y"].Values);
            // Unlike OrGate.Draw, the output pin is drawn with true as DrawPin's last argument,
            // the same flag that InvertedInputs supplies for each input.
            DrawPin(g, statePen, itemPen, l.Output1, l.Output2, true);
            Point[] arcPoints = GetArcBezierPoints(l);
            g.DrawLine(itemPen, l.Top1.X, l.Top1.Y, l.Top2.X, l.Top2.Y);
            g.DrawBezier(itemPen, arcPoints[0], arcPoints[1], arcPoints[2], arcPoints[3]);
            g.DrawBezier(itemPen, arcPoints[4], arcPoints[5], arcPoints[6], arcPoints[7]);
            g.DrawLine(itemPen, l.Bottom1.X, l.Bottom1.Y, l.Bottom2.X, l.Bottom2.Y);
            g.DrawBezier(itemPen, edgePoints[0], edgePoints[1], edgePoints[2], edgePoints[3]);

            // DrawBaseItems reaches Gate.Draw directly, because base.Draw here would run
            // OrGate.Draw and paint the outline a second time with an uninverted output pin.
            DrawBaseItems(g, region);
        }

        public override void Evaluate()
        {
            TriStateList output = FloatInput(0);

            for (int i = 1; i < Inputs; i++)
            {
                output |= FloatInput(i);
            }

            // The complement is applied once to the ORed result rather than to each input, and
            // that single step is what turns OrGate's fold into NOR.
            Pins["Y"].Values = OpenCollectorOutput(~output);
        }
    }
}
