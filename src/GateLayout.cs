using System;
using System.Collections.Generic;
using System.Drawing;

namespace LogicSim
{
    /// <summary>
    /// Where the parts of a gate's body lie for one orientation. Handles[0] is the centre of the
    /// input side; the body begins one grid step past it, and the output pin lies one grid step
    /// past the nose.
    /// </summary>
    internal class GateLayout
    {
        private Point _origin;
        private ItemOrientation _orientation;

        /// <param name="origin">Handles[0] of the gate</param>
        /// <param name="orientation">The way the gate faces</param>
        /// <param name="size">The body's size: Width along the way it faces, Height across</param>
        public GateLayout(Point origin, ItemOrientation orientation, Size size)
        {
            _origin = origin;
            _orientation = orientation;

            int back = Settings.GridSpacing;
            // The first third of the body is straight; the curved front takes the rest.
            int front = back + size.Width / 3;
            int nose = back + size.Width;
            int half = size.Height / 2;

            Top1 = Place(back, -half);
            Top2 = Place(front, -half);
            Bottom1 = Place(front, half);
            Bottom2 = Place(back, half);
            Side1 = Top1;
            Side2 = Bottom2;
            Output1 = Place(nose, 0);
            Output2 = Place(nose + Settings.GridSpacing, 0);

            Point corner1 = Place(front - (nose - front), -half);
            Point corner2 = Place(nose, half);
            ArcArea = Rectangle.FromLTRB(Math.Min(corner1.X, corner2.X), Math.Min(corner1.Y, corner2.Y),
                                         Math.Max(corner1.X, corner2.X), Math.Max(corner1.Y, corner2.Y));

            // The 180° sweep runs clockwise from this angle through the nose.
            switch (orientation)
            {
                case ItemOrientation.Right:
                    Angle = 270;
                    break;
                case ItemOrientation.Left:
                    Angle = 90;
                    break;
                case ItemOrientation.Down:
                    Angle = 0;
                    break;
                case ItemOrientation.Up:
                    Angle = 180;
                    break;
            }
        }

        /// <summary>
        /// Start angle of the front arc in ArcArea, in degrees.
        /// </summary>
        public float Angle { get; private set; }

        /// <summary>
        /// Rectangle of the ellipse whose half is the curved front.
        /// </summary>
        public Rectangle ArcArea { get; private set; }

        /// <summary>
        /// Bottom1 to Bottom2: the bottom (or right) edge from the front back.
        /// </summary>
        public Point Bottom1 { get; private set; }

        public Point Bottom2 { get; private set; }

        /// <summary>
        /// Output1 to Output2: the output line from the nose to the pin.
        /// </summary>
        public Point Output1 { get; private set; }

        public Point Output2 { get; private set; }

        /// <summary>
        /// Side1 to Side2: the back edge, Side1 at its top or left end.
        /// </summary>
        public Point Side1 { get; private set; }

        public Point Side2 { get; private set; }

        /// <summary>
        /// Top1 to Top2: the top (or left) edge from the back to where the curved front starts.
        /// </summary>
        public Point Top1 { get; private set; }

        public Point Top2 { get; private set; }

        /// <summary>
        /// Gets each input's line: A its inner end on the back edge, B its outer end where the
        /// pin is. The inputs take the grid rows of the body one each, from the top or left; an
        /// even count leaves the middle row free.
        /// </summary>
        public IEnumerable<Pair<Point, Point>> InputLocations(int inputs, Size size)
        {
            int across = Settings.GridSpacing / 2 - size.Height / 2;
            for (int i = 0; i < inputs; i++, across += Settings.GridSpacing)
            {
                if (across == 0 && inputs % 2 == 0)
                    across += Settings.GridSpacing;
                yield return new Pair<Point, Point>(Place(Settings.GridSpacing, across), Place(0, across));
            }
        }

        /// <summary>
        /// Turns a point given along the way the item faces and across it into a canvas point
        /// relative to <paramref name="origin"/>. Across runs to the top for Left and Right, to
        /// the left for Up and Down, when negative.
        /// </summary>
        internal static Point Place(Point origin, ItemOrientation orientation, int along, int across)
        {
            switch (orientation)
            {
                case ItemOrientation.Left:
                    return new Point(origin.X - along, origin.Y + across);
                case ItemOrientation.Down:
                    return new Point(origin.X + across, origin.Y + along);
                case ItemOrientation.Up:
                    return new Point(origin.X + across, origin.Y - along);
                default:
                    return new Point(origin.X + along, origin.Y + across);
            }
        }

        private Point Place(int along, int across)
        {
            return Place(_origin, _orientation, along, across);
        }
    }
}
