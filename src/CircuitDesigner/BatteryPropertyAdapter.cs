/*
 * Presents a battery's voltage in a property grid by wrapping a ComponentData: the name comes from
 * ClassName (read-only), and Voltage reads and writes slot 0 of CustomProperties.
 */
using MindFusion.Diagramming.WinForms;

namespace CircuitDesigner
{
    public class BatteryPropertyAdapter
    {
        private readonly ComponentData _componentData;

        public BatteryPropertyAdapter(ComponentData componentData)
        {
            _componentData = componentData;
        }

        [System.ComponentModel.Category("General")]
        public string Name => _componentData.ClassName;

        [System.ComponentModel.Category("Electrical Parameters")]
        [System.ComponentModel.DisplayName("Voltage")]
        [System.ComponentModel.Description("Voltage value in Volts.")]
        public double Value
        {
            get => _componentData.CustomProperties.Length > 0 ? _componentData.CustomProperties[0] : 9.0;
            // Writes go straight into the shared CustomProperties array, so the wrapped component
            // sees them at once; with an empty array, edits are dropped and 9.0 keeps showing.
            set { if (_componentData.CustomProperties.Length > 0) _componentData.CustomProperties[0] = value; }
        }
    }
}
