/*
 * Drives CircuitSimulator on the sample file and on small circuits built with Part, reading
 * results from wire labels through Volts. It also tests MatrixSolver.SolveMatrix directly. Each
 * test stops the simulation it started, because the simulator keeps its state and timer in
 * statics. The timer test reaches that timer by reflection and raises one tick by hand.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using CircuitDesigner;
using MindFusion.Diagramming;
using Xunit;

// The simulator keeps its state in statics, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SimulationTests
{
    public static string SamplePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleCircuit.json");

    /// <summary>
    /// Builds a 40 by 40 node at the origin the way a dropped part looks, taking its image and
    /// anchors from the component data.
    /// </summary>
    public static ShapeNode Part(Diagram diagram, ComponentData data)
    {
        ShapeNode node = diagram.Factory.CreateShapeNode(0, 0, 40, 40);
        node.Tag = data;
        node.Image = data.ComponentImage;
        node.AnchorPattern = data.NodeAnchorPoints;
        return node;
    }

    /// <summary>
    /// Strips the trailing V and parses with the current culture, so a label such as 4.5V gives
    /// 4.5.
    /// </summary>
    public static double Volts(DiagramLink link) => double.Parse(link.Text.TrimEnd('V'), CultureInfo.CurrentCulture);

    [Fact]
    public void SampleLoopShowsJunctionVoltagesAndLightsTheLed()
    {
        var diagram = new Diagram();
        DataManager.LoadCircuit(diagram, SamplePath);
        ShapeNode led = diagram.Nodes.OfType<ShapeNode>().Single(n => ((ComponentData)n.Tag).ClassName == "LED");
        // Kept to check that running swaps the LED image and stopping restores this same object.
        var dark = led.Image;

        CircuitSimulator.RunSimulation(diagram);
        Assert.Equal(new[] { 9.0, 4.5, 0.0 }, diagram.Links.Select(Volts));
        Assert.NotSame(dark, led.Image);

        CircuitSimulator.StopSimulation(diagram);
        Assert.All(diagram.Links, l => Assert.Equal("", l.Text));
        Assert.Same(dark, led.Image);
        Assert.False(CircuitSimulator.GetSimulationRunning());
    }

    [Fact]
    public void TimerTicksSolveTheDiagramStartedLast()
    {
        var first = new Diagram();
        DataManager.LoadCircuit(first, SamplePath);
        CircuitSimulator.RunSimulation(first);
        CircuitSimulator.StopSimulation(first);
        var second = new Diagram();
        DataManager.LoadCircuit(second, SamplePath);
        CircuitSimulator.RunSimulation(second);

        // The value changes only after RunSimulation, so the 8.1 below shows that a tick re-reads
        // part values and solves the second diagram, not the first one.
        second.Nodes.Select(n => n.Tag).OfType<ResistorData>().Single().CustomProperties = new[] { 90.0 };
        object timer = typeof(CircuitSimulator).GetField("simulationTimer", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        // Calls the timer's non-public OnTick, which raises Tick as a real interval would.
        timer.GetType().GetMethod("OnTick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(timer, new object[] { EventArgs.Empty });
        double[] volts = second.Links.Select(Volts).ToArray();
        CircuitSimulator.StopSimulation(second);

        Assert.Equal(new[] { 9.0, 8.1, 0.0 }, volts);
    }

    [Theory]
    [InlineData(true, 0.18)]
    [InlineData(false, 9.0)]
    public void TransistorSwitchesOnItsBaseVoltage(bool baseHigh, double collectorVolts)
    {
        var diagram = new Diagram();
        ShapeNode battery = Part(diagram, new BatteryData(1));
        ShapeNode load = Part(diagram, new ResistorData(2));
        ShapeNode transistor = Part(diagram, new TransistorData(3));
        diagram.Factory.CreateDiagramLink(battery, 1, load, 0);
        DiagramLink collector = diagram.Factory.CreateDiagramLink(load, 1, transistor, 1);
        diagram.Factory.CreateDiagramLink(transistor, 2, battery, 0);
        // The base, anchor 0, goes to battery anchor 1 when baseHigh, and otherwise to anchor 0,
        // the same anchor the emitter returns to.
        diagram.Factory.CreateDiagramLink(transistor, 0, battery, baseHigh ? 1 : 0);

        CircuitSimulator.RunSimulation(diagram);
        double volts = Volts(collector);
        CircuitSimulator.StopSimulation(diagram);

        Assert.Equal(collectorVolts, volts, 2);
    }

    [Fact]
    public void CapacitorChargesOverTicks()
    {
        var diagram = new Diagram();
        ShapeNode battery = Part(diagram, new BatteryData(1));
        ShapeNode resistor = Part(diagram, new ResistorData(2));
        var data = new CapacitorData(3) { CustomProperties = new[] { 1e6 } };
        ShapeNode capacitor = Part(diagram, data);
        diagram.Factory.CreateDiagramLink(battery, 1, resistor, 0);
        diagram.Factory.CreateDiagramLink(resistor, 1, capacitor, 1);
        diagram.Factory.CreateDiagramLink(capacitor, 0, battery, 0);

        CircuitSimulator.RunSimulation(diagram);
        // Both expected values fit the step V = (100·Vprev + 9)/101: first 9/101 ≈ 0.089, then
        // (100 × 0.0891 + 9)/101 ≈ 0.177.
        double first = data.LastVoltage;
        // StartSimulationLoop is expected to take one more step at once, before any tick.
        CircuitSimulator.StartSimulationLoop(diagram);
        double second = data.LastVoltage;
        CircuitSimulator.StopSimulation(diagram);

        // One one-second step a tick through 100 ohms into 1 F.
        Assert.Equal(0.089, first, 3);
        Assert.Equal(0.177, second, 3);
    }

    [Fact]
    public void SolverPivotsPastAZeroDiagonal()
    {
        // The first row has a zero diagonal, so rows must be swapped. Checking x = (1, 2): 0 + 2 =
        // 2 and 1 + 2 = 3.
        double[] x = MatrixSolver.SolveMatrix(new double[,] { { 0, 1 }, { 1, 1 } }, new double[] { 2, 3 });
        Assert.Equal(new[] { 1.0, 2.0 }, x);
    }

    [Fact]
    public void SolverSetsTheUnknownsOfASingularSystemToZero()
    {
        // Rows one and two are equal and row three is zero; the whole 2 goes to the first unknown
        // and the zero row's 5 is left unmet.
        double[] x = MatrixSolver.SolveMatrix(new double[,] { { 1, 1, 0 }, { 1, 1, 0 }, { 0, 0, 0 } }, new double[] { 2, 2, 5 });
        Assert.Equal(new[] { 2.0, 0.0, 0.0 }, x);
    }
}
