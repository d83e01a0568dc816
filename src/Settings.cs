using System.Drawing;

namespace LogicSim
{
    /// <summary>
    /// The grid and the shared pens and brushes items draw with. Each pen is one shared
    /// instance: CircuitItem.GetStatePen compares them by reference.
    /// </summary>
    internal static class Settings
    {
        /// <summary>
        /// Distance in pixels between grid points; handles and pins sit on them.
        /// </summary>
        public const int GridSpacing = 16;

        public static readonly Pen ItemColorPen = new Pen(Color.White, 2);
        public static readonly Pen FloatColorPen = new Pen(Color.RoyalBlue, 2);
        public static readonly Pen LowColorPen = new Pen(Color.Green, 2);
        public static readonly Pen HighColorPen = new Pen(Color.Lime, 2);
        public static readonly Pen ErrorColorPen = new Pen(Color.Red, 2);
        public static readonly Pen WarningColorPen = new Pen(Color.Orange, 2);

        /// <summary>
        /// Value text: white on the black canvas, as Input's edit box shows it.
        /// </summary>
        public static readonly Brush TextColorBrush = new SolidBrush(Color.White);
        public static readonly Brush LabelColorBrush = new SolidBrush(Color.Yellow);
    }
}
