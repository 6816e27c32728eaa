/*
 * Builds a MainForm per test, since xUnit makes a new instance for each, and finds controls by
 * walking the control tree. Input arrives through reflection into protected canvas handlers,
 * ProcessCmdKey and button handlers. The coordinates assume the form opens with three parts and
 * three wires: a battery near (280, 140) and a resistor near (500, 140).
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CircuitDesigner;
using MindFusion.Diagramming;
using MindFusion.Diagramming.WinForms;
using MindFusion.Diagramming.WinForms.Controls;
using Xunit;

/// <summary>Drives MainForm through its own controls, as its mouse and key events would.</summary>
public class WindowTests
{
    private readonly MainForm form = new MainForm();
    private DiagramView View => All<DiagramView>().Single();
    private Diagram Diagram => View.Diagram;
    private PropertyGrid Grid => All<PropertyGrid>().Single();
    private Button Button(string text) => All<Button>().Single(b => b.Text == text);

    private IEnumerable<T> All<T>() => Descendants(form).OfType<T>();
    private static IEnumerable<Control> Descendants(Control c) => c.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Descendants(child)));

    /// <summary>
    /// Finds only non-public instance methods; for a public name it gets null and the call throws.
    /// </summary>
    private static object Call(object target, string method, params object[] args) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);

    private static MouseEventArgs Mouse(int x, int y) => new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);

    /// <summary>
    /// Two moves pass the canvas's 2-pixel drag threshold. Click is a zero-length drag, so it
    /// selects a part or clears the selection instead of wiring.
    /// </summary>
    private void Drag(int fromX, int fromY, int toX, int toY)
    {
        Call(View, "OnMouseDown", Mouse(fromX, fromY));
        Call(View, "OnMouseMove", Mouse((fromX + toX) / 2, (fromY + toY) / 2));
        Call(View, "OnMouseMove", Mouse(toX, toY));
        Call(View, "OnMouseUp", Mouse(toX, toY));
    }

    private void Click(int x, int y) => Drag(x, y, x, y);

    private ShapeNode Node(string className) => Diagram.Nodes.OfType<ShapeNode>().Single(n => ((ComponentData)n.Tag).ClassName == className);

    /// <summary>
    /// Converts the canvas point to screen coordinates because OnDragDrop converts back with
    /// PointToClient. The drop appends, so the new node is last.
    /// </summary>
    private ShapeNode DropFromToolbox(int item, int x, int y)
    {
        var toolbox = (List<ShapeNode>)typeof(ItemListView).GetField("items", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(All<ItemListView>().Single());
        Point screen = View.PointToScreen(new Point(x, y));
        Call(View, "OnDragDrop", new DragEventArgs(new DataObject(toolbox[item]), 0, screen.X, screen.Y, DragDropEffects.Copy, DragDropEffects.Copy));
        return (ShapeNode)Diagram.Nodes.Last();
    }

    [Fact]
    public void DroppedToolboxPartGetsAFreshComponent()
    {
        ShapeNode battery = DropFromToolbox(0, 300, 60);

        var data = Assert.IsType<BatteryData>(battery.Tag);
        Assert.Equal(5, data.UniqueId);
        Assert.Equal(new RectangleF(300, 60, 40, 40), battery.Bounds);
        Assert.Same(data.NodeAnchorPoints, battery.AnchorPattern);
        Assert.Equal(4, Diagram.Nodes.Count());
    }

    [Fact]
    public void DraggingFromOnePartToAnotherWiresTheirNearestTerminals()
    {
        ShapeNode battery = Node("Battery"), resistor = Node("Resistor");

        // The battery is unselected, so this wires its anchor nearest the press to the resistor
        // anchor nearest the release.
        Drag(280, 155, 500, 125);

        DiagramLink wire = Diagram.Links.Last();
        Assert.Equal(4, Diagram.Links.Count());
        Assert.Equal((battery, 1, resistor, 0), ((ShapeNode)wire.Origin, wire.OriginAnchor, (ShapeNode)wire.Destination, wire.DestinationAnchor));
    }

    [Fact]
    public void ValueEditedInTheGridIsWhatTheSimulationUses()
    {
        Click(500, 140);
        ((ResistorPropertyAdapter)Grid.SelectedObject).Value = 90;
        // With the resistor at 90, the labels match the 9, 8.1 and 0 of the timer test.
        Call(Button("Simulate"), "OnClick", System.EventArgs.Empty);

        Assert.Equal(new[] { 9.0, 8.1, 0.0 }, Diagram.Links.Select(SimulationTests.Volts));
        Call(Button("Stop"), "OnClick", System.EventArgs.Empty);
        Assert.Equal("Simulate", Button("Simulate").Text);

        Click(100, 40);
        Assert.Null(Grid.SelectedObject);
    }

    [Fact]
    public void DraggingTheSelectedPartMovesItWithoutResizing()
    {
        ShapeNode resistor = Node("Resistor");
        // This first click selects the resistor, so the drag moves it: the (30, 20) offset takes
        // its expected start at (480, 120) to (510, 140).
        Click(500, 140);

        Drag(500, 140, 530, 160);

        Assert.Equal(new RectangleF(510, 140, 40, 40), resistor.Bounds);
        Assert.Equal(3, Diagram.Links.Count());
    }

    [Fact]
    public void RAndShiftRTurnTheSelectedPart()
    {
        ShapeNode battery = Node("Battery");
        Click(280, 140);

        // R adds 90 and each Shift+R subtracts 90: 90 - 90 - 90 = -90.
        Call(form, "ProcessCmdKey", new Message(), Keys.R);
        Assert.Equal(90, battery.RotationAngle);
        Call(form, "ProcessCmdKey", new Message(), Keys.R | Keys.Shift);
        Call(form, "ProcessCmdKey", new Message(), Keys.R | Keys.Shift);
        Assert.Equal(-90, battery.RotationAngle);
    }

    [Fact]
    public void ClearEmptiesTheCanvasAndRestartsIds()
    {
        Click(280, 140);

        // The Clear button is pressed through OnMouseDown rather than OnClick.
        Call(Button("Clear"), "OnMouseDown", Mouse(5, 5));

        Assert.Empty(Diagram.Nodes);
        Assert.Empty(Diagram.Links);
        Assert.Null(Grid.SelectedObject);
        Assert.Equal(2, ((ComponentData)DropFromToolbox(1, 300, 60).Tag).UniqueId);
    }
}
