using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace LogicSim
{
    /// <summary>
    /// Drop-down for the Label Location property: the nine positions around the item, laid out
    /// where they put the label, and Automatic. Choosing one sets Value to the position's point
    /// as CircuitItem.LocationConverter numbers them and closes the drop-down.
    /// </summary>
    internal class LabelLocationEditor : UserControl
    {
        private const int ButtonSize = 28;

        private Point _value;

        public LabelLocationEditor()
        {
            // Y = 0 to 8 row by row from the top left, as GetTextLocation reads them.
            for (int i = 0; i < 9; i++)
            {
                AddButton(new Point(Int32.MaxValue, i), String.Empty,
                          new Rectangle((i % 3) * ButtonSize, (i / 3) * ButtonSize, ButtonSize, ButtonSize));
            }
            AddButton(new Point(Int32.MaxValue, Int32.MaxValue), "(Automatic)",
                      new Rectangle(0, 3 * ButtonSize, 3 * ButtonSize, ButtonSize));
            Size = new Size(3 * ButtonSize, 4 * ButtonSize);
        }

        /// <summary>
        /// Gets or sets the service that shows this drop-down and closes it.
        /// </summary>
        public IWindowsFormsEditorService Service { get; set; }

        /// <summary>
        /// Gets or sets the chosen label location; the button of the current one is highlighted.
        /// </summary>
        public Point Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                foreach (Control c in Controls)
                {
                    c.BackColor = ((Point)c.Tag == value) ? SystemColors.Highlight : SystemColors.Control;
                }
            }
        }

        private void AddButton(Point value, string text, Rectangle bounds)
        {
            Button b = new Button();
            b.Tag = value;
            b.Text = text;
            b.Bounds = bounds;
            b.Click += new EventHandler(Button_Click);
            Controls.Add(b);
        }

        private void Button_Click(object sender, EventArgs e)
        {
            Value = (Point)((Control)sender).Tag;
            Service.CloseDropDown();
        }
    }
}
