/*
 * Runs DataManager against real temporary files. A saved and reloaded circuit must keep each
 * part's class, id, bounds, rotation and first custom value, and each wire's ends, all in the same
 * order. A Diode entry is expected to drop out together with its wire. A missing file must leave
 * the diagram untouched. LoadCircuit returns one past the highest loaded id, or 1 when nothing is
 * read.
 */
using System.IO;
using System.Linq;
using CircuitDesigner;
using MindFusion.Diagramming;
using Xunit;

public class PersistenceTests
{
    /// <summary>
    /// Parts are expected to carry their ComponentData in Tag; the cast fails the test otherwise.
    /// </summary>
    private static ComponentData Data(DiagramNode node) => (ComponentData)node.Tag;

    [Fact]
    public void SaveAndLoadKeepPartsValuesRotationAndWires()
    {
        var diagram = new Diagram();
        DataManager.LoadCircuit(diagram, SimulationTests.SamplePath);
        ShapeNode resistor = diagram.Nodes.OfType<ShapeNode>().Single(n => Data(n).ClassName == "Resistor");
        // These are changed before saving so the comparison proves they are written, not just
        // restored from defaults.
        resistor.RotationAngle = 90;
        Data(resistor).CustomProperties[0] = 470;
        string file = Path.GetTempFileName();

        DataManager.SaveCircuit(diagram, file);
        var loaded = new Diagram();
        int nextId = DataManager.LoadCircuit(loaded, file);

        // One past the sample's highest id, 3.
        Assert.Equal(4, nextId);
        // Sequences compare in order, so loading must also keep the saved order.
        Assert.Equal(
            diagram.Nodes.OfType<ShapeNode>().Select(n => (Data(n).ClassName, Data(n).UniqueId, n.Bounds, n.RotationAngle, Data(n).CustomProperties[0])),
            loaded.Nodes.OfType<ShapeNode>().Select(n => (Data(n).ClassName, Data(n).UniqueId, n.Bounds, n.RotationAngle, Data(n).CustomProperties[0])));
        Assert.Equal(
            diagram.Links.Select(l => (Data(l.Origin).UniqueId, l.OriginAnchor, Data(l.Destination).UniqueId, l.DestinationAnchor)),
            loaded.Links.Select(l => (Data(l.Origin).UniqueId, l.OriginAnchor, Data(l.Destination).UniqueId, l.DestinationAnchor)));
    }

    [Fact]
    public void UnknownPartIsSkippedWithItsWires()
    {
        string file = Path.GetTempFileName();
        // Battery 7 and LED 9 stay; the Battery-to-Diode wire must vanish with the Diode, while
        // the LED-to-Battery wire survives.
        File.WriteAllText(file, @"{ ""Components"": [
            { ""UniqueId"": 7, ""ClassName"": ""Battery"", ""Width"": 40, ""Height"": 40 },
            { ""UniqueId"": 8, ""ClassName"": ""Diode"", ""Width"": 40, ""Height"": 40 },
            { ""UniqueId"": 9, ""ClassName"": ""LED"", ""Width"": 40, ""Height"": 40 } ],
          ""Links"": [
            { ""OriginComponentId"": 7, ""OriginAnchorIndex"": 1, ""DestComponentId"": 8, ""DestAnchorIndex"": 0 },
            { ""OriginComponentId"": 9, ""OriginAnchorIndex"": 1, ""DestComponentId"": 7, ""DestAnchorIndex"": 0 } ] }");
        var diagram = new Diagram();

        int nextId = DataManager.LoadCircuit(diagram, file);

        // 9 + 1, from the LED, the highest id kept.
        Assert.Equal(10, nextId);
        Assert.Equal(new[] { "Battery", "LED" }, diagram.Nodes.Select(n => Data(n).ClassName));
        DiagramLink link = Assert.Single(diagram.Links);
        Assert.Equal((9, 7), (Data(link.Origin).UniqueId, Data(link.Destination).UniqueId));
    }

    [Fact]
    public void MissingFileReturnsOneAndKeepsTheDiagram()
    {
        var diagram = new Diagram();
        DataManager.LoadCircuit(diagram, SimulationTests.SamplePath);

        // A missing file yields 1, and the three sample parts already loaded stay.
        Assert.Equal(1, DataManager.LoadCircuit(diagram, Path.Combine(Path.GetTempPath(), "no-such-circuit.json")));
        Assert.Equal(3, diagram.Nodes.Count());
    }
}
