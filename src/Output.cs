/*
 * Displays the value on its single input pin D as text inside a pointed label at the far end of a
 * short lead. Handles[0] carries the pin and Handles[1] the label. The signs of the vector from
 * Handles[0] to Handles[1] decide the text alignment and which way CalcOutputShape points the
 * label. HitTestRegion and Draw both size the label through CalcOutputShape, and CalculateBounds
 * takes Bounds from the hit-test region. Evaluate does nothing, since the value is only read.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace LogicSim
{
    class Output : IOItem
    {
        /// <summary>
        /// The bits argument sets the width of D; Clone passes BitWidth back in so the copy gets
        /// the same width.
        /// </summary>
        public Output(int bits) : base()
        {
            Handles.Add(new Handle());
            Handles.Add(new Handle());

            Pins.Add(new Pin("D", "D", bits, Direction.In));
        }

        public override Region HitTestRegion
        {
            get
            {
                GraphicsPath gp = new GraphicsPath();

                // The lead is widened into an 8-pixel band whose offsets are 4 times the sine and
                // minus 4 times the cosine of the angle, which is perpendicular to the lead for an
                // angle in radians. At angle 0 the offsets are (0, -4), so a horizontal lead's
                // band spans y - 4 to y + 4.
                double directionRadians = GetAngle(Handles[0].Location, Handles[1].Location);

                int rectOffsetX = (int)(Math.Sin(directionRadians) * 4.0f);
                int rectOffsetY = -(int)(Math.Cos(directionRadians) * 4.0f);

                gp.AddLine(Handles[0].X + rectOffsetX, Handles[0].Y + rectOffsetY, Handles[1].X + rectOffsetX, Handles[1].Y + rectOffsetY);
                gp.AddLine(Handles[1].X + rectOffsetX, Handles[1].Y + rectOffsetY, Handles[1].X - rectOffsetX, Handles[1].Y - rectOffsetY);
                gp.AddLine(Handles[1].X - rectOffsetX, Handles[1].Y - rectOffsetY, Handles[0].X - rectOffsetX, Handles[0].Y - rectOffsetY);
                gp.AddLine(Handles[0].X - rectOffsetX, Handles[0].Y - rectOffsetY, Handles[0].X + rectOffsetX, Handles[0].Y + rectOffsetY);

                int dirX = Handles[1].X - Handles[0].X;
                int dirY = Handles[1].Y - Handles[0].Y;

                StringFormat strFormat = new StringFormat();

                // A nonzero horizontal span means a horizontal probe; otherwise the label is
                // placed above or below according to the sign of dirY.
                if (dirX != 0)
                {
                    strFormat.Alignment = (dirX < 0 ? StringAlignment.Far : StringAlignment.Near);
                    strFormat.LineAlignment = StringAlignment.Center;
                }
                else
                {
                    strFormat.Alignment = StringAlignment.Center;
                    strFormat.LineAlignment = (dirY < 0 ? StringAlignment.Far : StringAlignment.Near);
                }

                // The text uses the item's Radix, so the hit area grows and shrinks with the
                // length of the value shown.
                string str = Pins["D"].Values.ToString(Radix);

                Rectangle strRect = CalcTextRect(dirX, dirY, str, new Font(FontFamily.GenericSansSerif, 17, FontStyle.Bold, GraphicsUnit.Pixel), Orientation);

                // CalcOutputShape widens strRect by reference and returns the pointed outline,
                // which is appended to the band within the same figure.
                Point[] shape = CalcOutputShape(dirX, dirY, ref strRect);

                gp.AddLines(shape);

                // Closed, so that libgdiplus (Mono) fills the region as GDI+ does an open figure.
                gp.CloseFigure();
                Region result = new Region(gp);

                return result;
            }
        }

        public override void CalculateBounds()
        {
            GraphicsPath gp = new GraphicsPath();

            gp.AddRectangles(HitTestRegion.GetRegionScans(new Matrix()));

            // Bounds here is truncated rather than rounded.
            Bounds = Rectangle.Truncate(gp.GetBounds());
        }

        public override object Clone()
        {
            Output o = new Output(base.BitWidth);

            base.CloneTo(o);

            return o;
        }

        public override void Draw(Graphics g, Rectangle region)
        {
            Pen p = GetStatePen(Pins["D"].Values);

            // An item in error is drawn with the error pen whatever value D holds.
            if (Error)
                p = Settings.ErrorColorPen;

            // The code works on a new Pen so that setting EndCap leaves the pen it came from
            // untouched.
            p = new Pen(p.Color, p.Width);
            p.EndCap = LineCap.Custom;

            GraphicsPath gp = new GraphicsPath();

            gp.AddLine(0, -6, 3, 0);
            gp.AddLine(0, -6, -3, 0);

            int dirX = Handles[1].X - Handles[0].X;
            int dirY = Handles[1].Y - Handles[0].Y;

            StringFormat strFormat = new StringFormat();

            if (dirX != 0)
            {
                strFormat.Alignment = (dirX < 0 ? StringAlignment.Far : StringAlignment.Near);
                strFormat.LineAlignment = StringAlignment.Center;
            }
            else
            {
                strFormat.Alignment = StringAlignment.Center;
                strFormat.LineAlignment = (dirY < 0 ? StringAlignment.Far : StringAlignment.Near);
            }

            string str = Pins["D"].Values.ToString(Radix);

            // strFormat's alignment only guides where CalcTextRect places the text around
            // Handles[1]. It is reset to Near below because, once CalcOutputShape has adjusted it,
            // strRect.Location is already the text's top-left corner.
            Rectangle strRect = CalcTextRect(g, str, new Font(FontFamily.GenericSansSerif, 18, FontStyle.Bold, GraphicsUnit.Pixel), Handles[1].Location, Orientation, strFormat);

            int endx = Handles[1].X;
            int endy = Handles[1].Y;

            Point[] shape = CalcOutputShape(dirX, dirY, ref strRect);

            strFormat.Alignment = StringAlignment.Near;
            strFormat.LineAlignment = StringAlignment.Near;

            DrawTextRotated(g, str, Settings.TextColorBrush, new Font(FontFamily.GenericSansSerif, 18, FontStyle.Bold, GraphicsUnit.Pixel), strRect.Location, strFormat, Orientation);

            if (shape.Length > 0)
                g.DrawLines(new Pen(p.Color, 2), shape);

            // The lead is drawn last, running from the pin at Handles[0] to the label end at
            // Handles[1].
            g.DrawLine(p, Handles[0].X, Handles[0].Y, endx, endy);

            base.Draw(g, region);
        }

        public override void Evaluate()
        {

        }

        public override Direction GetPinDataDirection(Pin p)
        {
            // D is reported as an input in every case.
            return Direction.In;
        }

        /// <summary>
        /// Grows strRect by half a grid step toward the pointed side, then picks diff so that the
        /// tip lands on a grid line. For positive coordinates, rightward and downward labels use
        /// the next multiple of GridSpacing past the edge, while leftward and upward labels use the
        /// multiple at or before it. If GridSpacing were 10, a rightward strRect with X 0 and Width
        /// 33 would widen to 38, diff would be 2, the shoulders would sit at X 35 and the tip at X
        /// 40. Each outline repeats its first point so that DrawLines closes it.
        /// </summary>
        static Point[] CalcOutputShape(int dirX, int dirY, ref Rectangle strRect)
        {
            Point[] shape = new Point[0];
            int diff;

            if (dirX != 0)
            {
                if (dirX > 0)
                {
                    strRect.Width += Settings.GridSpacing / 2;
                    diff = (Settings.GridSpacing - (strRect.Right % Settings.GridSpacing));
                    shape = new Point[]{  new Point(strRect.Right + diff - (Settings.GridSpacing / 2), strRect.Top),
                                    new Point(strRect.Left, strRect.Top),
                                    new Point(strRect.Left, strRect.Bottom),
                                    new Point(strRect.Right + diff - (Settings.GridSpacing / 2), strRect.Bottom),
                                    new Point(strRect.Right + diff, strRect.Top + strRect.Height/2), 
                                    new Point(strRect.Right + diff - (Settings.GridSpacing / 2), strRect.Top)};

                    // Once the outline is fixed, the text is nudged 5 pixels right inside the
                    // widened box; the leftward case does the same after first moving the box
                    // left.
                    strRect.X += 5;
                }
                else
                {
                    strRect.X -= Settings.GridSpacing / 2;
                    strRect.Width += Settings.GridSpacing / 2;
                    diff = (strRect.Left % Settings.GridSpacing);
                    shape = new Point[]{  new Point(strRect.Left - diff + Settings.GridSpacing/2, strRect.Top),
                                    new Point(strRect.Right, strRect.Top),
                                    new Point(strRect.Right, strRect.Bottom),
                                    new Point(strRect.Left - diff + Settings.GridSpacing/2, strRect.Bottom),
                                    new Point(strRect.Left - diff, strRect.Top + strRect.Height/2), 
                                    new Point(strRect.Left - diff + Settings.GridSpacing/2, strRect.Top)};
                    strRect.X += 5;
                }
            }
            else
            {
                // With dirX at zero, a positive dirY points the label down. A zero or negative
                // dirY, including both handles at one spot, takes the upward branch.
                if (dirY > 0)
                {
                    strRect.Height += Settings.GridSpacing / 2;
                    diff = Settings.GridSpacing - (strRect.Bottom % Settings.GridSpacing);
                    shape = new Point[]{  new Point(strRect.Left, strRect.Top),
                                    new Point(strRect.Right, strRect.Top),
                                    new Point(strRect.Right, strRect.Bottom + diff - Settings.GridSpacing/2),
                                    new Point(strRect.Left + strRect.Width/2, strRect.Bottom + diff),
                                    new Point(strRect.Left, strRect.Bottom + diff - Settings.GridSpacing/2),
                                    new Point(strRect.Left, strRect.Top)};
                }
                else
                {
                    strRect.Y -= Settings.GridSpacing / 2;
                    strRect.Height += Settings.GridSpacing / 2;
                    diff = (strRect.Top % Settings.GridSpacing);
                    shape = new Point[] { new Point(strRect.Left, strRect.Top - diff + Settings.GridSpacing / 2),
                                    new Point(strRect.Left + strRect.Width/2, strRect.Top - diff),
                                    new Point(strRect.Right, strRect.Top - diff + Settings.GridSpacing/2),
                                    new Point(strRect.Right, strRect.Bottom),
                                    new Point(strRect.Left, strRect.Bottom),
                                    new Point(strRect.Left, strRect.Top - diff + Settings.GridSpacing/2)};
                }
            }

            return shape;
        }

        /// <summary>
        /// Rebuilds the handles around the origin, putting Handles[1] at (0, 0) and Handles[0] one
        /// grid step off in the named direction. It then drags from (0, 0) to the saved location,
        /// so the drag starts where Handles[1] now sits and ends where Handles[1] was.
        /// </summary>
        public override void Reorient(ItemOrientation newDirection)
        {
            Point originalLocation = Handles[1].Location;

            Handles[1].Location = new Point(0, 0);

            switch (newDirection)
            {
                case ItemOrientation.Up:
                    Handles[0].Location = new Point(0, -Settings.GridSpacing);
                    break;
                case ItemOrientation.Down:
                    Handles[0].Location = new Point(0, Settings.GridSpacing);
                    break;
                case ItemOrientation.Left:
                    Handles[0].Location = new Point(-Settings.GridSpacing, 0);
                    break;
                case ItemOrientation.Right:
                    Handles[0].Location = new Point(Settings.GridSpacing, 0);
                    break;
            }

            this.StartDrag(0, 0);
            this.DragItem(originalLocation.X, originalLocation.Y);
        }

        public override void SetDefaultHandleLocations()
        {
            // Placing Handles[0] one step left of Handles[1] gives dirX > 0, which produces the
            // rightward label.
            Handles[0].Location = new Point(-Settings.GridSpacing, 0);
            Handles[1].Location = new Point(0, 0);
        }

        public override void SetPinLocations()
        {
            // D is set from Handles[0] at the moment of the call, so it stays stale after a handle
            // move until this runs again.
            Pins["D"].Location = Handles[0].Location;
        }
    }
}
