/*
 * Checks gate logic through the canvas. Each test places a gate at a fixed point, puts one-bit
 * inputs and probes on its pins through Ui, changes an input or a gate property, and then reads
 * the probe. A gate property set in code is followed by UpdateItem before the probe is read. The
 * last test skips the canvas and checks pin geometry on bare gates.
 */
using System.Drawing;
using LogicSim;
using Xunit;

public class GateTests
{
    private static readonly Point At = new Point(320, 160);

    [Fact]
    public void OrGateIsHWhenAnyInputIsH()
    {
        SimulatorControl c = Ui.NewCanvas();
        OrGate gate = Ui.Place(c, new OrGate(), At);
        Input a = Ui.InputOn(c, gate.Pins["A"], "H");
        Input b = Ui.InputOn(c, gate.Pins["B"], "L");
        Output y = Ui.OutputOn(c, gate.Pins["Y"]);

        Assert.Equal("H", Ui.Value(y));
        Ui.Set(c, a, "L");
        Assert.Equal("L", Ui.Value(y));
    }

    [Fact]
    public void NorGateInvertsAndCountsAThirdInput()
    {
        SimulatorControl c = Ui.NewCanvas();
        NorGate gate = Ui.Place(c, new NorGate(), At);
        // Raising Inputs to 3 is followed by UpdateItem before pin C is used.
        gate.Inputs = 3;
        c.UpdateItem(gate);
        Ui.InputOn(c, gate.Pins["A"], "L");
        Ui.InputOn(c, gate.Pins["B"], "L");
        Input third = Ui.InputOn(c, gate.Pins["C"], "L");
        Output y = Ui.OutputOn(c, gate.Pins["Y"]);

        Assert.Equal("H", Ui.Value(y));
        Ui.Set(c, third, "H");
        Assert.Equal("L", Ui.Value(y));
    }

    [Fact]
    public void TristateBufferPassesAWhileOEIsH()
    {
        SimulatorControl c = Ui.NewCanvas();
        TristateBuffer buffer = Ui.Place(c, new TristateBuffer(), At);
        Ui.InputOn(c, buffer.Pins["A"], "H");
        Input oe = Ui.InputOn(c, buffer.Pins["OE"], "H");
        Output y = Ui.OutputOn(c, buffer.Pins["Y"]);

        Assert.Equal("H", Ui.Value(y));
        Ui.Set(c, oe, "L");
        // With OE low the buffer stops driving, so the probe sees a floating Z rather than A.
        Assert.Equal("Z", Ui.Value(y));
    }

    [Fact]
    public void TristateInverterPassesTheInverseOfA()
    {
        SimulatorControl c = Ui.NewCanvas();
        TristateInverter inverter = Ui.Place(c, new TristateInverter(), At);
        Input a = Ui.InputOn(c, inverter.Pins["A"], "H");
        Ui.InputOn(c, inverter.Pins["OE"], "H");
        Output y = Ui.OutputOn(c, inverter.Pins["Y"]);

        Assert.Equal("L", Ui.Value(y));
        Ui.Set(c, a, "L");
        Assert.Equal("H", Ui.Value(y));
    }

    [Fact]
    public void UnconnectedInputsReadAsTheFloatingRuleSays()
    {
        SimulatorControl c = Ui.NewCanvas();
        OrGate gate = Ui.Place(c, new OrGate(), At);
        Output y = Ui.OutputOn(c, gate.Pins["Y"]);

        // No inputs are wired, so both read by the gate's FloatingInputs rule: the default rule
        // gives H, Low gives L, and Error comes through as E.
        Assert.Equal("H", Ui.Value(y));
        gate.FloatingInputs = TriState.Low;
        c.UpdateItem(gate);
        Assert.Equal("L", Ui.Value(y));
        gate.FloatingInputs = TriState.Error;
        c.UpdateItem(gate);
        Assert.Equal("E", Ui.Value(y));
    }

    [Fact]
    public void InvertedInputFlipsItsEffect()
    {
        SimulatorControl c = Ui.NewCanvas();
        OrGate gate = Ui.Place(c, new OrGate(), At);
        Ui.InputOn(c, gate.Pins["A"], "H");
        Ui.InputOn(c, gate.Pins["B"], "L");
        Output y = Ui.OutputOn(c, gate.Pins["Y"]);

        // Inverting input 0 makes A's H count as L, so the OR of L and L is L.
        gate.InvertedInputs[0] = true;
        c.UpdateItem(gate);
        Assert.Equal("L", Ui.Value(y));
    }

    [Fact]
    public void OpenCollectorLeavesAnHOutputFloating()
    {
        SimulatorControl c = Ui.NewCanvas();
        OrGate gate = Ui.Place(c, new OrGate(), At);
        Ui.InputOn(c, gate.Pins["A"], "H");
        Output y = Ui.OutputOn(c, gate.Pins["Y"]);

        // With open collector the gate does not drive its H, so the probe reads Z.
        gate.OpenCollector = true;
        c.UpdateItem(gate);
        Assert.Equal("Z", Ui.Value(y));
    }

    [Fact]
    public void EveryPinLiesOnAGridPointInEachOrientation()
    {
        // One gate of each type is reused for all four orientations, and SetPinLocations is called
        // directly, with no canvas.
        foreach (Gate gate in new Gate[] { new OrGate { Inputs = 4 }, new NorGate { Inputs = 3 }, new TristateBuffer(), new TristateInverter() })
        {
            foreach (ItemOrientation orientation in new[] { ItemOrientation.Right, ItemOrientation.Left, ItemOrientation.Up, ItemOrientation.Down })
            {
                gate.Orientation = orientation;
                gate.SetPinLocations();
                foreach (Pin p in gate.Pins)
                {
                    Assert.Equal(SimulatorControl.SnapPoint(p.Location), p.Location);
                }
                // Handles[1] is the point Ui.Place puts an item at, and it coincides with Y in
                // every orientation.
                Assert.Equal(gate.Pins["Y"].Location, gate.Handles[1].Location);
            }
        }
    }
}
