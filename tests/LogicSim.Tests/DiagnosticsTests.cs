/*
 * Checks two debugging aids. The first is the property grid's extra entries: pin values under
 * Debugging, and the Tag. The second is the trace messages logged when a wire end connects to or
 * leaves a pin, which a listener added to the process-wide Trace.Listeners captures while the test
 * runs.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using LogicSim;
using Xunit;

/// <summary>
/// The test config file turns the ShowPinValues and Pin switches on.
/// </summary>
public class DiagnosticsTests
{
    [Fact]
    public void ShowPinValuesListsPinsAndTagUnderDebugging()
    {
        SimulatorControl c = Ui.NewCanvas();
        Input input = Ui.Place(c, new Input(Input.Types.Binary, 1, TriState.High), new Point(96, 96));

        PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(input);

        Assert.Equal("Debugging", properties["Q"].Category);
        // Pin values show one letter per bit, so this one-bit input built High reads H.
        Assert.Equal("H", properties["Q"].GetValue(input));
        Assert.True(properties["Tag"].IsBrowsable);
        Assert.Equal(input.Tag, properties["Tag"].GetValue(input));
    }

    [Fact]
    public void PinConnectionsAreTracedByQualifiedName()
    {
        StringWriter log = new StringWriter();
        TextWriterTraceListener listener = new TextWriterTraceListener(log);
        Trace.Listeners.Add(listener);
        try
        {
            SimulatorControl c = Ui.NewCanvas();
            Input input = Ui.Place(c, new Input(Input.Types.Binary, 1, TriState.High), new Point(96, 96));
            Output probe = Ui.Place(c, new Output(1), new Point(320, 96));
            Ui.Drag(c, input.Pins["Q"].Location, probe.Pins["D"].Location);
            string wireEnd = ((Wire)c.SelectedItem).Pins["A"].QualifiedName;
            // Grabs the input 14 px left of its handle and drags it down 64 px, so Q no longer
            // meets the wire end and the disconnect is logged.
            Ui.Drag(c, Ui.Offset(input.Handles[1].Location, -14, 0), new Point(82, 160));
            listener.Flush();

            Assert.Contains("Pin: Connecting " + wireEnd + " to " + input.Pins["Q"].QualifiedName, log.ToString());
            Assert.Contains("Pin: Disconnecting " + wireEnd + " from " + input.Pins["Q"].QualifiedName, log.ToString());
        }
        finally
        {
            // Trace.Listeners is shared by the whole process, so the listener is removed even when
            // an assertion fails.
            Trace.Listeners.Remove(listener);
        }
    }
}
