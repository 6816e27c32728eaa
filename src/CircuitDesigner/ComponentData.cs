/*
 * Describes each component placed on the diagram; an instance is kept in the ShapeNode's Tag,
 * where the simulator and DataManager read its ClassName string to choose behaviour and its
 * CustomProperties for numeric values. Both concrete types shown load their icon from the Icons
 * folder under the application directory and define two anchors, index 0 tagged NegativeTerminal
 * and index 1 PositiveTerminal.
 */
using System;
using System.Drawing;
using MindFusion.Diagramming;
using System.IO;

namespace CircuitDesigner
{
    public abstract class ComponentData
    {
        public Image ComponentImage { get; set; }
        public AnchorPattern NodeAnchorPoints { get; set; }
        /// <summary>
        /// Meaning per index depends on the type; the simulator substitutes defaults when the array
        /// is empty.
        /// </summary>
        public double[] CustomProperties { get; set; }
        public string ClassName { get; set; }
        public int UniqueId { get; set; }

        /// <summary>
        /// The base versions do nothing; the simulator calls CheckActivation for LED and LightBulb
        /// nodes and Deactivate when stopping.
        /// </summary>
        public virtual bool CheckActivation(double voltageDrop, DiagramNode diagramNode) { return false; }
        public virtual void Deactivate(DiagramNode diagramNode) { }
    }

    public class ResistorData : ComponentData
    {
        public ResistorData(int id)
        {
            UniqueId = id;
            ClassName = "Resistor";
            // Image.FromFile throws if the icon file does not exist, so construction, including
            // while loading a circuit, fails without it.
            ComponentImage = Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Icons", "resistorSchematic.png"));
            AnchorPoint topAnchor = new AnchorPoint(50f, 0f);
            topAnchor.Tag = "NegativeTerminal";
            AnchorPoint bottomAnchor = new AnchorPoint(50f, 100f);
            bottomAnchor.Tag = "PositiveTerminal";
            NodeAnchorPoints = new AnchorPattern(new AnchorPoint[] { topAnchor, bottomAnchor });
            CustomProperties = new double[] { 100.0 };
        }
    }

    public class CapacitorData : ComponentData
    {
        /// <summary>
        /// Written by the simulator on a tick's last pass as V(anchor 1) − V(anchor 0); DataManager
        /// does not save it.
        /// </summary>
        public double LastVoltage { get; set; }

        public CapacitorData(int id)
        {
            UniqueId = id;
            ClassName = "Capacitor";
            ComponentImage = Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Icons", "capacitorSchematic.png"));
            AnchorPoint leftAnchor = new AnchorPoint(0f, 50f);
            leftAnchor.Tag = "NegativeTerminal";
            AnchorPoint rightAnchor = new AnchorPoint(100f, 50f);
            rightAnchor.Tag = "PositiveTerminal";
            NodeAnchorPoints = new AnchorPattern(new AnchorPoint[] { leftAnchor, rightAnchor });
            // The simulator reads this value as microfarads and multiplies it by 1e-6.
            CustomProperties = new double[] { 100.0 };
        }
    }
}
