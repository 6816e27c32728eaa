/*
 * Sets up the transistor component's data: its id and class name, its schematic icon from the
 * Icons folder, three tagged terminals and three default values in CustomProperties.
 */
using System;
using System.IO;
using MindFusion.Diagramming;

namespace CircuitDesigner
{
    public class TransistorData : ComponentData
    {
        public TransistorData(int id)
        {
            UniqueId = id;
            ClassName = "Transistor";

            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            ComponentImage = System.Drawing.Image.FromFile(Path.Combine(baseDirectory, "Icons", "transistorSchematic.png"));

            // The base sits at the middle of the left edge, while the collector and the emitter
            // share x = 61 at the top and bottom edges.
            AnchorPoint baseTerminal = new AnchorPoint(0, 50);
            baseTerminal.Tag = "Base";
            AnchorPoint collector = new AnchorPoint(61, 0);
            collector.Tag = "Collector";
            AnchorPoint emitter = new AnchorPoint(61, 100);
            emitter.Tag = "Emitter";

            NodeAnchorPoints = new AnchorPattern(new AnchorPoint[] { baseTerminal, collector, emitter });
            
            CustomProperties = new double[] { 25.0, 0.7, 2.0 };
        }
    }
}
