/*
 * Checks placing from the main window: a toolbox button arms an item, a canvas click puts it down
 * snapped to the grid, and the new item ends up selected on the canvas and in the property grid.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LogicSim;
using Xunit;

public class StartTests
{
    [Fact]
    public void ToolboxButtonThenCanvasClickPlacesThatItemSelected()
    {
        using (MainForm form = new MainForm())
        {
            SimulatorControl canvas = (SimulatorControl)form.Controls.Find("simulatorControl1", true).Single();
            ToolStrip toolbox = form.Controls.OfType<ToolStrip>().Single();
            toolbox.Items.Cast<ToolStripItem>().Single(b => b.Text == "OR Gate").PerformClick();

            // 197, 99 snaps to 192, 96 on the 16 px grid.
            Ui.Click(canvas, new Point(197, 99));

            OrGate gate = Assert.IsType<OrGate>(canvas.SelectedItem);
            Assert.Equal(new Point(192, 96), gate.Handles[1].Location);
            Assert.Same(gate, form.Controls.OfType<PropertyGrid>().Single().SelectedObject);
        }
    }
}
