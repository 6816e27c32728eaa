/*
 * Models a light bulb whose schematic image switches between a lit and an unlit form. Both images
 * are loaded once at construction. CheckActivation compares the size of a voltage drop with the
 * threshold in CustomProperties[0]. On a change, it updates isActivated, ComponentImage and the
 * diagram node's image together, and Deactivate handles the switch back to off.
 */
using System;
using System.IO;
using MindFusion.Diagramming;
using System.Drawing;

namespace CircuitDesigner
{
    public class LightBulbData : ComponentData
    {
        private Image activeImage;
        private Image inactiveImage;
        /// <summary>
        /// Holds the state currently shown, so CheckActivation reports only transitions.
        /// </summary>
        private bool isActivated = false;

        public LightBulbData(int id)
        {
            UniqueId = id;
            ClassName = "LightBulb";

            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            
            string inactiveImagePath = Path.Combine(baseDirectory, "Icons", "lightBulbInactiveSchematic.png");
            string activeImagePath = Path.Combine(baseDirectory, "Icons", "lightBulbActiveSchematic.png");

            inactiveImage = System.Drawing.Image.FromFile(inactiveImagePath);
            activeImage = System.Drawing.Image.FromFile(activeImagePath);
            ComponentImage = inactiveImage;

            AnchorPoint negativeTerminal = new AnchorPoint(0, 50);
            negativeTerminal.Tag = "NegativeTerminal";
            AnchorPoint positiveTerminal = new AnchorPoint(100, 50);
            positiveTerminal.Tag = "PositiveTerminal";

            NodeAnchorPoints = new AnchorPattern(new AnchorPoint[] { negativeTerminal, positiveTerminal });
            
            // CustomProperties[0] is the threshold used by CheckActivation.
            CustomProperties = new double[] { 2.0 };
        }

        /// <summary>
        /// Returns true only on a state change, and a drop exactly equal to the threshold counts as
        /// lit.
        /// </summary>
        public override bool CheckActivation(double voltageDrop, DiagramNode diagramNode)
        {
            double threshold = CustomProperties[0];
            // The drop is taken as a magnitude, so polarity does not matter: -3.0 becomes 3.0 and
            // lights a bulb whose threshold is 2.0.
            if (voltageDrop < 0) voltageDrop = -voltageDrop;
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
                    return true;
                }
            }
            else
            {
                if (isActivated)
                {
                    Deactivate(diagramNode);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the unlit state unconditionally and updates the node's image when the node is a
        /// ShapeNode; CheckActivation calls it for the off transition.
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
