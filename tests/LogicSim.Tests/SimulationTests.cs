/*
 * Checks the simulator. It covers how two drivers on one net resolve, that a feedback loop either
 * holds a state or is given up on, that tristate drivers share a bus and flag conflicts, and how
 * splitters and width mismatches show their bits. Circuits are built on a canvas with Ui, and
 * wires are made by dragging from one pin to another.
 */
using System.ComponentModel;
using System.Drawing;
using LogicSim;
using Xunit;

public class SimulationTests
{
    [Fact]
    public void DriversResolveBitByBit()
    {
        TriState z = TriState.Z, l = TriState.Low, h = TriState.High, e = TriState.Error;

        // Z yields to any driver, equal drivers agree, H against L gives Error, and Warning
        // against H gives Error too.
        Assert.Equal(h, Simulator.Resolve(z, h));
        Assert.Equal(l, Simulator.Resolve(l, z));
        Assert.Equal(z, Simulator.Resolve(z, z));
        Assert.Equal(h, Simulator.Resolve(h, h));
        Assert.Equal(e, Simulator.Resolve(h, l));
        Assert.Equal(e, Simulator.Resolve(TriState.Warning, h));
    }

    [Fact]
    public void CrossCoupledNorLatchHoldsItsState()
    {
        SimulatorControl c = Ui.NewCanvas();
        NorGate top = Ui.Place(c, new NorGate(), new Point(192, 96));
        NorGate bottom = Ui.Place(c, new NorGate(), new Point(192, 224));
        Ui.Drag(c, top.Pins["Y"].Location, bottom.Pins["B"].Location);
        Ui.Drag(c, bottom.Pins["Y"].Location, top.Pins["B"].Location);
        Input reset = Ui.InputOn(c, top.Pins["A"], "L");
        Input set = Ui.InputOn(c, bottom.Pins["A"], "L");
        Output q = Ui.OutputOn(c, top.Pins["Y"]);
        Output other = Ui.Place(c, new Output(1), new Point(480, 400));

        // Pulsing set H then L drives bottom's Y low, so top sees L on both inputs and q becomes
        // H, which the loop then holds.
        Ui.Set(c, set, "H");
        Ui.Set(c, set, "L");
        Assert.Equal("H", Ui.Value(q));
        // Moving an unrelated probe must leave the held state alone.
        Ui.Drag(c, other.Handles[1].Location, new Point(480, 480));
        Assert.Equal("H", Ui.Value(q));

        Ui.Set(c, reset, "H");
        Ui.Set(c, reset, "L");
        Assert.Equal("L", Ui.Value(q));
    }

    [Fact]
    public void CircuitThatNeverSettlesStops()
    {
        SimulatorControl c = Ui.NewCanvas();
        NorGate[] ring = new NorGate[3];
        for (int i = 0; i < ring.Length; i++)
        {
            ring[i] = Ui.Place(c, new NorGate { Inputs = 1 }, new Point(160 + 128 * i, 96));
        }
        for (int i = 0; i < ring.Length; i++)
        {
            // Each one-input NOR inverts, and three in a ring form a loop with no stable state.
            Ui.Drag(c, ring[i].Pins["Y"].Location, ring[(i + 1) % ring.Length].Pins["A"].Location);
        }

        // Run is given the three gates directly and returns false because they never settle.
        Assert.False(new Simulator().Run(ring));
    }

    [Fact]
    public void SharedBusShowsTheEnabledDriverAndEOnAConflict()
    {
        SimulatorControl c = Ui.NewCanvas();
        TristateBuffer first = Ui.Place(c, new TristateBuffer(), new Point(192, 96));
        TristateBuffer second = Ui.Place(c, new TristateBuffer(), new Point(192, 224));
        Ui.Drag(c, first.Pins["Y"].Location, second.Pins["Y"].Location);
        // The drag from Y to Y leaves the new wire selected; that wire is the bus whose Error flag
        // is checked.
        Wire bus = (Wire)c.SelectedItem;
        Ui.InputOn(c, first.Pins["A"], "H");
        Ui.InputOn(c, second.Pins["A"], "L");
        Input firstEnable = Ui.InputOn(c, first.Pins["OE"], "H");
        Input secondEnable = Ui.InputOn(c, second.Pins["OE"], "L");
        Output probe = Ui.OutputOn(c, first.Pins["Y"]);

        Assert.Equal("H", Ui.Value(probe));
        Assert.False(probe.Error);

        Ui.Set(c, secondEnable, "H");
        // With both buffers enabled, H and L meet on the bus, which resolves to E and flags both
        // probe and bus.
        Assert.Equal("E", Ui.Value(probe));
        Assert.True(probe.Error);
        Assert.True(bus.Error);

        Ui.Set(c, firstEnable, "L");
        Ui.Set(c, secondEnable, "L");
        Assert.Equal("Z", Ui.Value(probe));
        Assert.False(bus.Error);
    }

    [Fact]
    public void BusSplitterOutputsCarryTheMappedBitsAtTheirWidths()
    {
        SimulatorControl c = Ui.NewCanvas();
        BusSplitter splitter = Ui.Place(c, new BusSplitter(), new Point(96, 256));
        splitter.Outputs = 8;
        c.UpdateItem(splitter);
        // Each of the eight outputs carries one bit, and read in pin order they repeat the input.
        Ui.InputOn(c, splitter.Pins["I"], "LLLLHHHH");
        string shown = "";
        for (int i = 0; i < 8; i++)
        {
            shown += Ui.Value(Ui.OutputOn(c, splitter.Pins[i]));
        }
        Assert.Equal("LLLLHHHH", shown);

        PropertyDescriptor pin1 = TypeDescriptor.GetProperties(splitter)["Values1"];
        // After Values1 is set from the text 4, 5 and the splitter is laid out again, the probe on
        // O0 takes O0's width and reads 1 in hexadecimal.
        pin1.SetValue(splitter, pin1.Converter.ConvertFromString("4, 5"));
        c.UpdateItem(splitter);
        Output pair = Ui.OutputOn(c, splitter.Pins["O0"]);
        Assert.Equal("1", pair.Pins["D"].Values.ToString(16));

        // With a 16-bit input, O0 carries two values and O1 one.
        splitter.BitWidth = 16;
        Assert.Equal(2, splitter.Pins["O0"].Values.Count);
        Assert.Single(splitter.Pins["O1"].Values);
    }

    [Fact]
    public void ValueOfAnotherWidthShowsWarningBits()
    {
        SimulatorControl c = Ui.NewCanvas();
        Input input = Ui.Place(c, new Input(Input.Types.Binary, 4, 0x5), new Point(96, 96));
        Output probe = Ui.Place(c, new Output(8), new Point(320, 96));
        Ui.Drag(c, input.Pins["Q"].Location, probe.Pins["D"].Location);

        // A 4-bit value on an 8-bit pin makes the pin show ??? in hexadecimal, with a warning
        // naming both widths.
        Assert.Equal("???", probe.Pins["D"].Values.ToString(16));
        Assert.Equal("Bus width does not match. Expected 8, got 4", probe.Pins["D"].WarningText);
    }
}
