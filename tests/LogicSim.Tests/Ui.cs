using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using LogicSim;
using Xunit;

// Windows Forms under Mono keeps one X connection: the tests drive it one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives a canvas as the mouse does, and places items as the toolbox does.
/// </summary>
internal static class Ui
{
    public const int Grid = 16;

    public static SimulatorControl NewCanvas()
    {
        SimulatorControl canvas = new SimulatorControl();
        canvas.Size = new Size(800, 600);
        canvas.CreateControl();
        return canvas;
    }

    public static void Press(Control c, Point p)
    {
        Raise(c, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
    }

    public static void Release(Control c, Point p)
    {
        Raise(c, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
    }

    public static void Click(Control c, Point p)
    {
        Press(c, p);
        Release(c, p);
    }

    public static void Drag(Control c, Point from, Point to)
    {
        Press(c, from);
        Raise(c, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, to.X, to.Y, 0));
        Release(c, to);
    }

    /// <summary>
    /// Places a clone of <paramref name="prototype"/> with its Handles[1] at <paramref name="p"/>.
    /// </summary>
    public static T Place<T>(SimulatorControl c, T prototype, Point p) where T : CircuitItem
    {
        prototype.SetDefaultHandleLocations();
        c.ItemToPlace = prototype;
        Click(c, p);
        return (T)c.SelectedItem;
    }

    /// <summary>
    /// Places an input whose pin lands on <paramref name="pin"/>.
    /// </summary>
    public static Input InputOn(SimulatorControl c, Pin pin, string state)
    {
        Input input = new Input(Input.Types.Binary, state.Length, (TriStateList)state);
        return Place(c, input, new Point(pin.Location.X - Grid, pin.Location.Y));
    }

    /// <summary>
    /// Places a probe whose pin lands on <paramref name="pin"/>.
    /// </summary>
    public static Output OutputOn(SimulatorControl c, Pin pin)
    {
        return Place(c, new Output(pin.Values.Count), new Point(pin.Location.X + Grid, pin.Location.Y));
    }

    /// <summary>
    /// Sets an input's state as the property grid does.
    /// </summary>
    public static void Set(SimulatorControl c, Input input, string state)
    {
        input.State = (TriStateList)state;
        c.UpdateItem(input);
    }

    public static string Value(Output output)
    {
        return output.Pins["D"].ValueAsString;
    }

    public static Point Offset(Point p, int x, int y)
    {
        return new Point(p.X + x, p.Y + y);
    }

    [DllImport("libX11")]
    private static extern IntPtr XOpenDisplay(IntPtr name);

    [DllImport("libX11")]
    private static extern int XSetInputFocus(IntPtr display, IntPtr window, int revertTo, IntPtr time);

    [DllImport("libX11")]
    private static extern int XFlush(IntPtr display);

    /// <summary>
    /// Shows the form and gives it the focus, which makes it Form.ActiveForm under a bare X
    /// server as a window manager would.
    /// </summary>
    public static void ShowFocused(Form form)
    {
        form.Show();
        Application.DoEvents();
        IntPtr display = XOpenDisplay(IntPtr.Zero);
        XSetInputFocus(display, form.Handle, 1, IntPtr.Zero);
        XFlush(display);
        for (int i = 0; i < 50 && Form.ActiveForm != form; i++)
        {
            System.Threading.Thread.Sleep(10);
            Application.DoEvents();
        }
    }

    public static void Raise(Control c, string method, EventArgs e)
    {
        c.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null)
                       .Invoke(c, new object[] { e });
    }
}
