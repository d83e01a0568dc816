using System;
using System.Drawing;
using System.Windows.Forms;

namespace LogicSim
{
    /// <summary>
    /// The main window: a toolbox of the item kinds, the canvas and a property grid showing the
    /// selected item.
    /// </summary>
    internal class MainForm : Form
    {
        private PropertyGrid propertyGrid1;
        private SimulatorControl simulatorControl1;
        private ToolStrip toolStrip1;

        public MainForm()
        {
            InitializeComponent();

            AddTool("Input", new Input(Input.Types.Binary, 1, TriState.Low));
            AddTool("Output", new Output(1));
            AddTool("OR Gate", new OrGate());
            AddTool("NOR Gate", new NorGate());
            AddTool("Tristate Buffer", new TristateBuffer());
            AddTool("Tristate Inverter", new TristateInverter());
            AddTool("Bus Splitter", new BusSplitter());
        }

        /// <summary>
        /// Adds a toolbox button that keeps <paramref name="prototype"/>; the canvas places a
        /// clone of it at its next click.
        /// </summary>
        private void AddTool(string text, CircuitItem prototype)
        {
            prototype.SetDefaultHandleLocations();
            ToolStripButton button = new ToolStripButton(text);
            button.Click += delegate { simulatorControl1.ItemToPlace = prototype; };
            toolStrip1.Items.Add(button);
        }

        private void InitializeComponent()
        {
            simulatorControl1 = new SimulatorControl();
            propertyGrid1 = new PropertyGrid();
            toolStrip1 = new ToolStrip();

            simulatorControl1.Name = "simulatorControl1";
            simulatorControl1.Dock = DockStyle.Fill;
            simulatorControl1.SelectionChanged += new EventHandler(simulatorControl1_SelectionChanged);
            simulatorControl1.MouseUp += delegate { propertyGrid1.Refresh(); };
            simulatorControl1.ControlRemoved += delegate { propertyGrid1.Refresh(); };

            propertyGrid1.Name = "propertyGrid1";
            propertyGrid1.Dock = DockStyle.Right;
            propertyGrid1.Width = 280;
            propertyGrid1.PropertyValueChanged += new PropertyValueChangedEventHandler(propertyGrid1_PropertyValueChanged);

            toolStrip1.Name = "toolStrip1";
            toolStrip1.Dock = DockStyle.Top;

            // The fill control is added first so the docked ones take their edges before it.
            Controls.Add(simulatorControl1);
            Controls.Add(propertyGrid1);
            Controls.Add(toolStrip1);

            ClientSize = new Size(1000, 680);
            Text = "LogicSim";
        }

        private void propertyGrid1_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            simulatorControl1.UpdateItem((CircuitItem)propertyGrid1.SelectedObject);
            // Shows what the edit changed besides itself: pins, their values, rebuilt outputs.
            propertyGrid1.Refresh();
        }

        private void simulatorControl1_SelectionChanged(object sender, EventArgs e)
        {
            propertyGrid1.SelectedObject = simulatorControl1.SelectedItem;
        }
    }
}
