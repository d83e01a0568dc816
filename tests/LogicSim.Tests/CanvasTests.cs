/*
 * Drives the canvas the way the mouse does: each test places items at grid points, presses and
 * drags from pins, bodies and handles, then checks pin locations, connections and the values the
 * simulator leaves on the pins. Each test builds its own canvas, so no test sees another's items.
 * The drags rely on the canvas's hit order: a handle of the selected item first, then a pin of any
 * item other than a wire within six pixels, then the topmost handle or body.
 */
using System.Drawing;
using LogicSim;
using Xunit;

public class CanvasTests
{
    [Fact]
    public void WireDrawnFromPinToPinCarriesTheValue()
    {
        SimulatorControl c = Ui.NewCanvas();
        Input input = Ui.Place(c, new Input(Input.Types.Binary, 1, TriState.High), new Point(96, 96));
        Output probe = Ui.Place(c, new Output(1), new Point(320, 192));

        // A press on the Q pin starts a new wire whose far end follows the mouse; releasing on D
        // makes its end share D's point, so the canvas connects them.
        Ui.Drag(c, input.Pins["Q"].Location, probe.Pins["D"].Location);

        Wire wire = Assert.IsType<Wire>(c.SelectedItem);
        Assert.Equal(input.Pins["Q"].Location, wire.Pins["A"].Location);
        // Q is an output and so drives the net of Q, both wire ends and D; D reads its High as H.
        Assert.Equal("H", Ui.Value(probe));
    }

    [Fact]
    public void MovingAnItemOffItsWireDisconnectsItUntilTheWireEndIsDraggedBack()
    {
        SimulatorControl c = Ui.NewCanvas();
        Input input = Ui.Place(c, new Input(Input.Types.Binary, 1, TriState.High), new Point(96, 96));
        Output probe = Ui.Place(c, new Output(1), new Point(320, 192));
        Point oldPin = input.Pins["Q"].Location;
        Ui.Drag(c, oldPin, probe.Pins["D"].Location);

        // Grabbed by its value box, left of the handle at the arrow's tip.
        Point body = Ui.Offset(input.Handles[1].Location, -14, 0);
        Ui.Drag(c, body, Ui.Offset(body, 0, 4 * Ui.Grid));

        // Moving the item moves its pin off the wire's end, and the canvas disconnects pins whose
        // points no longer match.
        Assert.Equal(Ui.Offset(oldPin, 0, 4 * Ui.Grid), input.Pins["Q"].Location);
        Assert.Empty(input.Pins["Q"].Connections);
        // With nothing driving the net of the wire and D any more, D reads Z.
        Assert.Equal("Z", Ui.Value(probe));

        // No pin of an item other than a wire lies at the old point now, so the press grabs the
        // wire's end handle and drags it alone onto the moved pin.
        Ui.Drag(c, oldPin, input.Pins["Q"].Location);
        Assert.Equal("H", Ui.Value(probe));
    }

    [Fact]
    public void WireTakesTheBusWidthWhetherSetBeforeOrAfterWiring()
    {
        SimulatorControl c = Ui.NewCanvas();
        Input input = Ui.Place(c, new Input(Input.Types.Binary, 8, 0xA5), new Point(96, 96));
        Output probe = Ui.Place(c, new Output(8), new Point(320, 96));
        Ui.Drag(c, input.Pins["Q"].Location, probe.Pins["D"].Location);
        // The wire's ends take the 8-bit value of the net Q drives, which is why they count 8
        // bits.
        Assert.Equal(8, ((Wire)c.SelectedItem).Pins["B"].Values.Count);
        Assert.Equal("A5", probe.Pins["D"].Values.ToString(16));

        Input narrow = Ui.Place(c, new Input(Input.Types.Binary, 1, TriState.High), new Point(96, 288));
        Output narrowProbe = Ui.Place(c, new Output(1), new Point(320, 288));
        Ui.Drag(c, narrow.Pins["Q"].Location, narrowProbe.Pins["D"].Location);
        Wire wire = (Wire)c.SelectedItem;
        narrowProbe.BitWidth = 8;
        c.UpdateItem(narrowProbe);
        narrow.BitWidth = 8;
        c.UpdateItem(narrow);
        Assert.Equal(8, wire.Pins["A"].Values.Count);
        Assert.Equal(narrow.State.ToString(), Ui.Value(narrowProbe));

        // A 4-bit input moved to the far end of its wire, and a loose 8-bit wire dragged onto
        // the near end: both wires are 4 bits.
        Input four = Ui.Place(c, new Input(Input.Types.Binary, 4, 0x5), new Point(96, 448));
        Point near = four.Pins["Q"].Location;
        // Clearing the selection keeps the next press from being taken by a handle of the selected
        // item.
        Ui.Click(c, new Point(700, 560));
        Ui.Drag(c, near, Ui.Offset(near, 6 * Ui.Grid, 0));
        Wire fourWire = (Wire)c.SelectedItem;
        Point body = Ui.Offset(four.Handles[1].Location, -14, 0);
        // Moving the input six grids right puts Q on the far end of the wire just drawn from its
        // old point.
        Ui.Drag(c, body, Ui.Offset(body, 6 * Ui.Grid, 0));
        Output eight = Ui.Place(c, new Output(8), new Point(320, 544));
        Ui.Click(c, new Point(700, 560));
        Ui.Drag(c, eight.Pins["D"].Location, Ui.Offset(eight.Pins["D"].Location, 0, -3 * Ui.Grid));
        Wire loose = (Wire)c.SelectedItem;
        Ui.Drag(c, Ui.Offset(eight.Handles[1].Location, 14, 0), new Point(600, 560));
        // A click one grid above the loose wire's start lands on its body and selects it, so the
        // next press takes its end handle.
        Ui.Click(c, Ui.Offset(loose.Handles[0].Location, 0, -Ui.Grid));
        Ui.Drag(c, loose.Handles[1].Location, near);
        // Now Q drives both wires, and their ends carry Q's four bits, 0x5.
        Assert.Equal("LHLH", loose.Pins["A"].Values.ToString());
        Assert.Equal(4, fourWire.Pins["B"].Values.Count);
    }

    [Fact]
    public void HitTestPicksHandlePinBodyOrNothing()
    {
        SimulatorControl c = Ui.NewCanvas();
        OrGate gate = Ui.Place(c, new OrGate(), new Point(320, 160));
        BusSplitter splitter = Ui.Place(c, new BusSplitter(), new Point(96, 400));
        CircuitItem item;

        Assert.Equal(HitTestResult.Handle, c.HitTest(gate.Handles[0].Location, out item));
        Assert.Same(gate, item);
        Assert.Equal(HitTestResult.Pin, c.HitTest(gate.Pins["A"].Location, out item));
        Assert.Equal(HitTestResult.Bounds, c.HitTest(Ui.Offset(gate.Handles[0].Location, 3 * Ui.Grid, 0), out item));
        // On a miss, the out item is set to null as well.
        Assert.Equal(HitTestResult.Nothing, c.HitTest(new Point(600, 500), out item));
        Assert.Null(item);
        Assert.Equal(HitTestResult.Handle, c.HitTest(splitter.Handles[0].Location, out item));
        Assert.Equal(HitTestResult.Nothing, c.HitTest(Ui.Offset(splitter.Handles[1].Location, 2 * Ui.Grid, 0), out item));

        TristateBuffer upward = Ui.Place(c, new TristateBuffer(), new Point(560, 160));
        upward.Orientation = ItemOrientation.Up;
        c.UpdateItem(upward);
        // UpdateItem recomputes the bounds after rotating, so the body now lies above the handle.
        Assert.Equal(HitTestResult.Bounds, c.HitTest(Ui.Offset(upward.Handles[0].Location, 0, -2 * Ui.Grid), out item));
        Assert.Same(upward, item);
    }

    [Fact]
    public void OrientationRepointsAnInput()
    {
        SimulatorControl c = Ui.NewCanvas();
        Input input = Ui.Place(c, new Input(Input.Types.Binary, 1, TriState.High), new Point(96, 96));

        input.Orientation = ItemOrientation.Down;
        c.UpdateItem(input);

        Assert.Equal(new Point(96, 96), input.Handles[1].Location);
        Assert.Equal(new Point(96, 96 + Ui.Grid), input.Pins["Q"].Location);
    }
}
