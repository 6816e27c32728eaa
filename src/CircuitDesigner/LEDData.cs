/*
 * Models an LED whose schematic image switches between a lit and an unlit form. The constructor
 * loads both images once. CheckActivation compares a voltage drop with the threshold in
 * CustomProperties[0]. When the state changes, it updates isActivated, ComponentImage and the
 * diagram node's image together, and Deactivate handles the switch back to off.
 */
using System;
using System.IO;
using MindFusion.Diagramming;

namespace CircuitDesigner
{
    public class LEDData : ComponentData
    {
        private System.Drawing.Image activeImage;
        private System.Drawing.Image inactiveImage;
        /// <summary>
        /// Holds the state currently shown, so CheckActivation can report transitions rather than
        /// levels.
        /// </summary>
        private bool isActivated = false;

        public LEDData(int id)
        {
            UniqueId = id;
            ClassName = "LED";
            
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            
            string inactiveImagePath = Path.Combine(baseDirectory, "Icons", "ledInactiveSchematic.png");
            string activeImagePath = Path.Combine(baseDirectory, "Icons", "ledActiveSchematic.png");

            inactiveImage = System.Drawing.Image.FromFile(inactiveImagePath);
            activeImage = System.Drawing.Image.FromFile(activeImagePath);
            ComponentImage = inactiveImage;

            // The terminals sit at the middle of the left and right edges, and their tags name the
            // polarity.
            AnchorPoint negativeTerminal = new AnchorPoint(0, 50);
            negativeTerminal.Tag = "NegativeTerminal";
            AnchorPoint positiveTerminal = new AnchorPoint(100, 50);
            positiveTerminal.Tag = "PositiveTerminal";

            NodeAnchorPoints = new AnchorPattern(new AnchorPoint[] { negativeTerminal, positiveTerminal });
            
            // CustomProperties[0] is the activation threshold that CheckActivation reads.
            CustomProperties = new double[] { 2.0 };
        }

        /// <summary>
        /// Returns true only when the state flips. With threshold 2.0, a drop of 2.5 while off
        /// lights the LED and returns true, a second 2.5 returns false, and then 1.0 turns it off
        /// and returns true. The signed drop is compared, so any negative drop keeps it off.
        /// </summary>
        public override bool CheckActivation(double voltageDrop, DiagramNode diagramNode)
        {
            double threshold = CustomProperties[0];
            if (voltageDrop >= threshold)
            {
                if (!isActivated)
                {
                    isActivated = true;
                    ComponentImage = activeImage;
                    
                    if (diagramNode is ShapeNode shapeNode)
                    {
                        shapeNode.Image = activeImage;
                    }
                    return true; // State changed
                }
            }
            else
            {
                if (isActivated)
                {
                    Deactivate(diagramNode);
                    return true; // State changed
                }
            }
            return false; // State not changed
        }

        /// <summary>
        /// Sets the unlit state whatever the current one is, keeping the data and the node's image
        /// in step.
        /// </summary>
        public override void Deactivate(DiagramNode diagramNode)
        {
            isActivated = false;
            ComponentImage = inactiveImage;
            
            if (diagramNode is ShapeNode shapeNode)
            {
                shapeNode.Image = inactiveImage;
            }
        }
    }
}
