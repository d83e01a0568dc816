/*
 * Checks how one-bit inputs answer clicks and presses, and how a wide input takes typed text.
 * Clicking the input's handle opens an edit box on the canvas. Return then commits the text, or
 * refuses it and leaves the box open with the state unchanged. The typing tests use a shown,
 * focused MainForm and find its canvas by control name.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LogicSim;
using Xunit;

public class InputTests
{
    /// <summary>
    /// Clicks the handle three times and joins the state read after each click, so the whole cycle
    /// reads as one string.
    /// </summary>
    private static string ClickThrice(SimulatorControl c, Input input)
    {
        string states = "";
        for (int i = 0; i < 3; i++)
        {
            Ui.Click(c, input.Handles[1].Location);
            states += input.State.ToString();
        }
        return states;
    }

    [Fact]
    public void ClickCyclesAOneBitInputAsItsTypeSays()
    {
        SimulatorControl c = Ui.NewCanvas();
        Input binary = Ui.Place(c, new Input(Input.Types.Binary, 1, TriState.Low), new Point(160, 96));
        Input tristate = Ui.Place(c, new Input(Input.Types.TriState, 1, TriState.Low), new Point(160, 192));
        Input momentary = Ui.Place(c, new Input(Input.Types.Momentary, 1, TriState.Low), new Point(160, 288));

        Assert.Equal("HLH", ClickThrice(c, binary));
        Assert.Equal("HZL", ClickThrice(c, tristate));
        // A click is a press plus a release, and a momentary switch drops back to L on release, so
        // it reads L after every click.
        Assert.Equal("LLL", ClickThrice(c, momentary));
    }

    [Fact]
    public void MomentaryInputIsHOnlyWhileHeld()
    {
        SimulatorControl c = Ui.NewCanvas();
        Input input = Ui.Place(c, new Input(Input.Types.Momentary, 1, TriState.Low), new Point(160, 96));
        Output probe = Ui.OutputOn(c, input.Pins["Q"]);

        Ui.Press(c, input.Handles[1].Location);
        Assert.Equal("H", Ui.Value(probe));
        Ui.Release(c, input.Handles[1].Location);
        Assert.Equal("L", Ui.Value(probe));
    }

    /// <summary>
    /// Clicks a wide input on the main window's canvas, types into its edit box and presses
    /// Return.
    /// </summary>
    private static void TypeInto(MainForm form, Input input, string text)
    {
        SimulatorControl c = (SimulatorControl)form.Controls.Find("simulatorControl1", true).Single();
        Ui.Click(c, input.Handles[1].Location);
        Assert.True(c.InInteractiveBox);
        // The edit box is taken as the canvas's last TextBox child.
        TextBox box = c.Controls.OfType<TextBox>().Last();
        box.Text = text;
        Ui.Raise(box, "OnPreviewKeyDown", new PreviewKeyDownEventArgs(Keys.Return));
    }

    [Fact]
    public void ReturnCommitsTheTypedTextInTheInputsRadix()
    {
        using (MainForm form = new MainForm())
        {
            Ui.ShowFocused(form);
            SimulatorControl c = (SimulatorControl)form.Controls.Find("simulatorControl1", true).Single();
            Input input = Ui.Place(c, new Input(Input.Types.Binary, 8, 0L), new Point(160, 160));
            Output probe = Ui.OutputOn(c, input.Pins["Q"]);

            TypeInto(form, input, "A5");

            Assert.False(c.InInteractiveBox);
            // A5 in the default radix sixteen is 1010 0101, and the probe shows it most
            // significant bit first as HLHLLHLH.
            Assert.Equal("HLHLLHLH", Ui.Value(probe));

            // Text that is no number is refused, and the box stays open.
            TypeInto(form, input, "1.5");
            Assert.True(c.InInteractiveBox);
            Assert.Equal("HLHLLHLH", Ui.Value(probe));
        }
    }

    [Fact]
    public void ZTypedIntoABinaryInputIsRefused()
    {
        using (MainForm form = new MainForm())
        {
            Ui.ShowFocused(form);
            SimulatorControl c = (SimulatorControl)form.Controls.Find("simulatorControl1", true).Single();
            Input input = Ui.Place(c, new Input(Input.Types.Binary, 8, 0x0F), new Point(160, 160));
            input.Radix = 2;

            TypeInto(form, input, "1Z");

            // 0x0F at eight bits is LLLLHHHH; Z is not a binary digit, so the text is refused and
            // the state is kept.
            Assert.Equal("LLLLHHHH", input.State.ToString());
            Assert.True(c.InInteractiveBox);

            // Delete at the end of the text leaves it as it is.
            TextBox box = c.Controls.OfType<TextBox>().Last();
            // Puts the caret after the last character, so Delete has nothing to remove.
            box.SelectionStart = box.Text.Length;
            Ui.Raise(box, "OnPreviewKeyDown", new PreviewKeyDownEventArgs(Keys.Delete));
            Assert.Equal("1Z", box.Text);
        }
    }
}
