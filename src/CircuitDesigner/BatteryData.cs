/*
 * Sets up the battery component's data: its id and class name, its schematic icon loaded from the
 * Icons folder beside the executable, two tagged terminals and one default value in
 * CustomProperties.
 */
using System;
using System.IO;
using MindFusion.Diagramming;

namespace CircuitDesigner
{
    public class BatteryData : ComponentData
    {
        public BatteryData(int id)
        {
            UniqueId = id;
            ClassName = "Battery";

            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            ComponentImage = System.Drawing.Image.FromFile(Path.Combine(baseDirectory, "Icons", "batterySchematic.png"));

            // The negative terminal sits at the top centre of the node and the positive terminal
            // at the bottom centre.
            AnchorPoint negativeTerminal = new AnchorPoint(50, 0);
            negativeTerminal.Tag = "NegativeTerminal";
            AnchorPoint positiveTerminal = new AnchorPoint(50, 100);
            positiveTerminal.Tag = "PositiveTerminal";
            
            NodeAnchorPoints = new AnchorPattern(new AnchorPoint[] { negativeTerminal, positiveTerminal });

            CustomProperties = new double[] { 9.0 }; // Default 9V
        }
    }
}
