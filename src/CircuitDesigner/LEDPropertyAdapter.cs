/*
 * Presents an LED's activation voltage in a property grid by wrapping a ComponentData: the name
 * comes from ClassName (read-only), and the voltage reads and writes slot 0 of CustomProperties.
 * Internal resistance is shown read-only as a fixed number that is not kept in the component's
 * data.
 */
using MindFusion.Diagramming.WinForms;

namespace CircuitDesigner
{
    public class LEDPropertyAdapter
    {
        private readonly ComponentData _componentData;

        public LEDPropertyAdapter(ComponentData componentData)
        {
            _componentData = componentData;
        }

        [System.ComponentModel.Category("General")]
        public string Name => _componentData.ClassName;

        [System.ComponentModel.Category("Electrical Parameters")]
        [System.ComponentModel.DisplayName("Activation Voltage")]
        [System.ComponentModel.Description("Activation Voltage in Volts")]
        public double Value
        {
            // An empty array shows 3.0 here, and the setter below then drops any edit; the array
            // must be non-null for the length check.
            get => _componentData.CustomProperties.Length > 0 ? _componentData.CustomProperties[0] : 3.0;
            set { if (_componentData.CustomProperties.Length > 0) _componentData.CustomProperties[0] = value; }
        }

        [System.ComponentModel.Category("Electrical Parameters")]
        [System.ComponentModel.DisplayName("Internal Resistance")]
        [System.ComponentModel.Description("Internal resistance of the LED in Ohms")]
        [System.ComponentModel.ReadOnly(true)]
        public double InternalResistance
        {
            // The value is fixed at 10.0 and has no setter, so it never changes and is never saved
            // into CustomProperties.
            get => 10.0;
        }
    }
}
