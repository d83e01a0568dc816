/*
 * Checks the property grid's converters and editors for item properties, and that an edit in the
 * main window's grid relays out and resimulates the item at once. GridContext plays the grid's
 * part: converters get it as their context and editors get it as their service provider. A
 * drop-down editor's choice is made by clicking the button numbered Choice.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using LogicSim;
using Xunit;

public class PropertyTests
{
    /// <summary>
    /// What the property grid hands a converter or an editor; its drop-down picks the button
    /// numbered Choice.
    /// </summary>
    private class GridContext : ITypeDescriptorContext, IWindowsFormsEditorService
    {
        public GridContext(object instance, PropertyDescriptor property)
        {
            Instance = instance;
            PropertyDescriptor = property;
        }

        public int Choice { get; set; }
        public bool Closed { get; private set; }
        public IContainer Container { get { return null; } }
        public object Instance { get; private set; }
        public PropertyDescriptor PropertyDescriptor { get; private set; }

        public object GetService(Type serviceType)
        {
            // Only the editor service is offered; an editor asking for any other service gets
            // null.
            return serviceType == typeof(IWindowsFormsEditorService) ? this : null;
        }

        public void OnComponentChanged()
        {
        }

        public bool OnComponentChanging()
        {
            return true;
        }

        public void CloseDropDown()
        {
            Closed = true;
        }

        public void DropDownControl(Control control)
        {
            // Rather than showing the drop-down, this clicks its child at index Choice at once; a
            // later assertion checks that the click led to CloseDropDown.
            Ui.Raise(control.Controls[Choice], "OnClick", EventArgs.Empty);
        }

        public DialogResult ShowDialog(Form dialog)
        {
            return DialogResult.Cancel;
        }
    }

    [Fact]
    public void InputTypeShowsAndTakesDisplayNames()
    {
        Input input = new Input(Input.Types.Binary, 1, TriState.Low);
        PropertyDescriptor type = TypeDescriptor.GetProperties(input)["Type"];
        TypeConverter converter = type.Converter;

        Assert.Equal(new[] { "Binary", "TriState", "Momentary Switch" },
                     converter.GetStandardValues().Cast<object>().Select(v => converter.ConvertToString(v)));
        type.SetValue(input, converter.ConvertFromString("Momentary Switch"));
        Assert.Equal(Input.Types.Momentary, input.Type);
        Assert.Equal(Input.Types.TriState, converter.ConvertFromString("TriState"));
    }

    [Fact]
    public void BitWidthOffersTheWidthsAndTakesAnother()
    {
        Output probe = new Output(1);
        PropertyDescriptor bitWidth = TypeDescriptor.GetProperties(probe)["BitWidth"];
        GridContext context = new GridContext(probe, bitWidth);
        TypeConverter converter = bitWidth.Converter;

        Assert.Equal(new object[] { 1, 2, 4, 8, 16, 32, 64 }, converter.GetStandardValues(context).Cast<object>());
        // The list is not exclusive, so a width outside it, such as 3, is accepted.
        Assert.False(converter.GetStandardValuesExclusive(context));
        bitWidth.SetValue(probe, converter.ConvertFromString(context, "3"));
        Assert.Equal(3, probe.BitWidth);
    }

    [Fact]
    public void LabelLocationDropDownSetsTheChosenPosition()
    {
        Output probe = new Output(1);
        PropertyDescriptor location = TypeDescriptor.GetProperties(probe)["LabelLocation"];
        UITypeEditor editor = (UITypeEditor)location.GetEditor(typeof(UITypeEditor));
        GridContext context = new GridContext(probe, location);

        // Choice starts at 0, so the first button is clicked; it yields Point(int.MaxValue, 0),
        // which the converter shows as [Top Left].
        object chosen = editor.EditValue(context, context, probe.LabelLocation);
        Assert.Equal(new Point(int.MaxValue, 0), chosen);
        Assert.Equal("[Top Left]", location.Converter.ConvertToString(context, chosen));
        Assert.True(context.Closed);

        // Button 9 yields the value the converter shows as (Automatic).
        context.Choice = 9;
        Assert.Equal("(Automatic)", location.Converter.ConvertToString(context, editor.EditValue(context, context, chosen)));
    }

    /// <summary>
    /// Sets a property of the item shown in the grid as the grid does, raising its
    /// PropertyValueChanged.
    /// </summary>
    private static void Edit(PropertyGrid grid, string name, object value)
    {
        PropertyDescriptor property = TypeDescriptor.GetProperties(grid.SelectedObject)[name];
        object old = property.GetValue(grid.SelectedObject);
        property.SetValue(grid.SelectedObject, value);
        // The raised event carries no grid item, only the old value read before the set.
        Ui.Raise(grid, "OnPropertyValueChanged", new PropertyValueChangedEventArgs(null, old));
    }

    [Fact]
    public void GridEditLaysOutAndSimulatesTheItemAtOnce()
    {
        using (MainForm form = new MainForm())
        {
            SimulatorControl c = (SimulatorControl)form.Controls.Find("simulatorControl1", true).Single();
            PropertyGrid grid = form.Controls.OfType<PropertyGrid>().Single();
            OrGate gate = Ui.Place(c, new OrGate(), new Point(320, 160));
            Output probe = Ui.OutputOn(c, gate.Pins["Y"]);
            // A click three grid units right of Handles[0] lands on the gate's body, which selects
            // it and puts it in the grid.
            Ui.Click(c, Ui.Offset(gate.Handles[0].Location, 3 * Ui.Grid, 0));
            Assert.Same(gate, grid.SelectedObject);

            Edit(grid, "FloatingInputs", TriState.Low);
            // Both OR inputs float, so under FloatingInputs Low the probe reads L without any
            // UpdateItem call from the test.
            Assert.Equal("L", Ui.Value(probe));

            Edit(grid, "Orientation", ItemOrientation.Left);
            Assert.NotEqual(probe.Pins["D"].Location, gate.Pins["Y"].Location);
            // Turned left, Y moves off the probe's pin, so the probe is unconnected and reads Z.
            Assert.Equal("Z", Ui.Value(probe));
        }
    }
}
