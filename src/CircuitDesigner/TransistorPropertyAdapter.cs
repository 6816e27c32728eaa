/*
 * Presents a transistor's three parameters in a property grid by wrapping a ComponentData.
 * Amplification factor, threshold voltage and saturation resistance map to slots 0, 1 and 2 of
 * CustomProperties. Each property checks for a null array and for its own index on its own, so a
 * short array shows real values for the slots it has and defaults for the rest.
 */
using MindFusion.Diagramming.WinForms;

namespace CircuitDesigner
{
    public class TransistorPropertyAdapter
    {
        private readonly ComponentData _componentData;

        public TransistorPropertyAdapter(ComponentData componentData)
        {
            _componentData = componentData;
        }

        [System.ComponentModel.Category("General")]
        public string Name => _componentData.ClassName;

        [System.ComponentModel.Category("Electrical Parameters")]
        [System.ComponentModel.DisplayName("Amplification Factor")]
        [System.ComponentModel.Description("Coefficient by which the component amplifies output voltage.")]
        public double AmplificationFactor
        {
            // If the array is null or empty, the grid shows 1.0 and the setter ignores edits; this
            // guard, unlike the other adapters, also covers null.
            get => _componentData.CustomProperties != null && _componentData.CustomProperties.Length > 0 ? _componentData.CustomProperties[0] : 1.0;
            set { if (_componentData.CustomProperties != null && _componentData.CustomProperties.Length > 0) _componentData.CustomProperties[0] = value; }
        }

        [System.ComponentModel.Category("Electrical Parameters")]
        [System.ComponentModel.DisplayName("Threshold Voltage")]
        [System.ComponentModel.Description("Voltage in Volts required for the component to activate.")]
        public double ThresholdVoltage
        {
            // Needs at least two slots: with an array of length 1, the amplification factor is
            // stored, but this shows 2.0 and edits are discarded.
            get => _componentData.CustomProperties != null && _componentData.CustomProperties.Length > 1 ? _componentData.CustomProperties[1] : 2.0;
            set { if (_componentData.CustomProperties != null && _componentData.CustomProperties.Length > 1) _componentData.CustomProperties[1] = value; }
        }

        [System.ComponentModel.Category("Electrical Parameters")]
        [System.ComponentModel.DisplayName("Saturation Resistance")]
        [System.ComponentModel.Description("Resistance in Ohms needed for the component to enter saturation mode.")]
        public double SaturationResistance
        {
            // Needs all three slots: with an array of length 2, the first two values are editable,
            // but this stays at 50.0 and edits are lost.
            get => _componentData.CustomProperties != null && _componentData.CustomProperties.Length > 2 ? _componentData.CustomProperties[2] : 50.0;
            set { if (_componentData.CustomProperties != null && _componentData.CustomProperties.Length > 2) _componentData.CustomProperties[2] = value; }
        }
    }
}
