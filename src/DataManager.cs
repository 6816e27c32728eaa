/*
 * Saves a diagram to an indented JSON file and rebuilds it from one through the CircuitSaveData
 * types. Saving copies every ShapeNode tagged with ComponentData and every link whose two ends are
 * such nodes. Loading recreates each component from its ClassName, reconnects links through a
 * UniqueId lookup and returns the next free id.
 */
using CircuitDesigner;
using MindFusion.Diagramming;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Windows.Forms;
using Shape = MindFusion.Diagramming.Shape;

public static class DataManager
{
    public static void SaveCircuit(Diagram diagram, string filePath)
    {
        var saveData = new CircuitSaveData();
        foreach (var node in diagram.Nodes)
        {
            if (node is ShapeNode sn)
            {
                if (sn.Tag is ComponentData cd)
                {
                    // Bounds, rotation and the properties array are written out; runtime state
                    // such as a capacitor's LastVoltage is not.
                    saveData.Components.Add(new SavedComponent
                    {
                        UniqueId = cd.UniqueId,
                        ClassName = cd.ClassName,
                        X = sn.Bounds.X,
                        Y = sn.Bounds.Y,
                        Width = sn.Bounds.Width,
                        Height = sn.Bounds.Height,
                        RotationAngle = sn.RotationAngle,
                        CustomProperties = cd.CustomProperties
                    });
                }
            }
        }
        // Links with an end that is not a tagged ShapeNode are left out of the file.
        foreach (var link in diagram.Links)
        {
            if (link.Origin is ShapeNode sOrigin && sOrigin.Tag is ComponentData cdOrigin)
            {
                if (link.Destination is ShapeNode sDest && sDest.Tag is ComponentData cdDest)
                {
                    saveData.Links.Add(new SavedLink
                    {
                        OriginComponentId = cdOrigin.UniqueId,
                        OriginAnchorIndex = link.OriginAnchor,
                        DestComponentId = cdDest.UniqueId,
                        DestAnchorIndex = link.DestinationAnchor
                    });
                }
            }
        }
        var options = new JsonSerializerOptions { WriteIndented = true };
        string jsonString = JsonSerializer.Serialize(saveData, options);
        File.WriteAllText(filePath, jsonString);
    }

    /// <summary>
    /// Returns the id for the next new component: the highest loaded UniqueId plus one, e.g. ids 3
    /// and 7 give 8, or 2 when no id above 1 loads. A file that does not exist or deserializes to
    /// null returns 1 and leaves the diagram as it was.
    /// </summary>
    public static int LoadCircuit(Diagram diagram, string filePath)
    {
        int maxId = 1;
        if (!File.Exists(filePath))
        {
            return maxId;
        }
        string jsonString = File.ReadAllText(filePath);
        // Malformed JSON throws here, before the diagram is cleared.
        var saveData = JsonSerializer.Deserialize<CircuitSaveData>(jsonString);
        if (saveData == null)
        {
            return maxId;
        }
        diagram.ClearAll();
        // Link routing is suspended while nodes and links are created and resumed once at the end.
        diagram.SuspendLinkRouter();
        Dictionary<int, ShapeNode> newNodes = new Dictionary<int, ShapeNode>();
        foreach (var sc in saveData.Components)
        {
            ComponentData newData = null;
            // An unknown class name creates no node, and saved links to it are skipped below.
            switch (sc.ClassName)
            {
                case "Battery":
                    newData = new BatteryData(sc.UniqueId);
                    break;
                case "Resistor":
                    newData = new ResistorData(sc.UniqueId);
                    break;
                case "Capacitor":
                    newData = new CapacitorData(sc.UniqueId);
                    break;
                case "LED":
                    newData = new LEDData(sc.UniqueId);
                    break;
                case "LightBulb":
                    newData = new LightBulbData(sc.UniqueId);
                    break;
                case "Transistor":
                    newData = new TransistorData(sc.UniqueId);
                    break;
            }
            if (newData != null)
            {
                // A null saved array keeps the constructor's default properties.
                if (sc.CustomProperties != null)
                {
                    newData.CustomProperties = sc.CustomProperties;
                }
                ShapeNode newNode = diagram.Factory.CreateShapeNode(sc.X, sc.Y, sc.Width, sc.Height);
                newNode.Shape = Shape.FromId("Rectangle");
                newNode.Image = newData.ComponentImage;
                newNode.RotationAngle = sc.RotationAngle;
                // Taking the anchor pattern from the fresh component data is what makes the saved
                // anchor indexes point at the same terminals again.
                newNode.AnchorPattern = newData.NodeAnchorPoints;
                newNode.Tag = newData;
                // A repeated UniqueId overwrites this entry, so links attach to the last node with
                // that id.
                newNodes[sc.UniqueId] = newNode;
                if (sc.UniqueId > maxId)
                {
                    maxId = sc.UniqueId;
                }
            }
        }
        foreach (var sLink in saveData.Links)
        {
            if (newNodes.ContainsKey(sLink.OriginComponentId) && newNodes.ContainsKey(sLink.DestComponentId))
            {
                ShapeNode originNode = newNodes[sLink.OriginComponentId];
                ShapeNode destNode = newNodes[sLink.DestComponentId];
                DiagramLink newLink = diagram.Factory.CreateDiagramLink(originNode, sLink.OriginAnchorIndex, destNode, sLink.DestAnchorIndex);
                // Links are drawn without arrowheads at either end.
                newLink.HeadShape = null;
                newLink.BaseShape = null;
            }
        }
        diagram.ResumeLinkRouter(true);
        return maxId + 1;
    }
}
