/*
 * Hosts the circuit editor window: a left toolbox of template components, a central diagram, and a
 * right property grid above a Simulate button. Dropping a toolbox item raises NodeCreated, which
 * gives the node a new ComponentData of the same type with the next id from idCounter. Selecting
 * one node shows a type-specific property adapter in the grid. Save, Load and Clear go through
 * DataManager and the diagram, and Load and Clear stop a running CircuitSimulator before the
 * diagram is replaced. idCounter is shared by node creation, loading and clearing, and each path
 * here that replaces the diagram also resets or reloads it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using MindFusion.Diagramming;
using MindFusion.Diagramming.WinForms;
using MindFusion.Diagramming.WinForms.Controls;
using MindFusion.Drawing;

namespace CircuitDesigner
{
    public class MainForm : Form
    {
        // Variables for storing original size of a node when modifying
        private float originalWidth;
        /// <summary>
        /// Captured in Diagram_NodeModifyingStarted and compared in Diagram_NodeModifying to block
        /// resizing.
        /// </summary>
        private float originalHeight;

        private System.ComponentModel.IContainer components = null;
        private DiagramView diagramView1;
        private Panel panel1;
        private Button simulate_button;
        private Panel panel2;
        private PropertyGrid propertyGrid1;
        private Button loadButton;
        private Button saveButton;
        private Panel panel3;
        private Button clearButton;
        private ItemListView itemListComponents;

        // Field to store component instances (identified by unique ID)
        private List<ComponentData> componentInstances = new List<ComponentData>();
        // Global counter to assign unique IDs to newly created components
        private int idCounter = 1;

        /// <summary>
        /// Wires the diagram events, styles the links, fills the toolbox and loads the sample
        /// circuit. InitializeComponent must run first because every later step uses the controls
        /// it creates.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();

            // DiagramView configuration
            diagramView1.Behavior = Behavior.LinkShapes;

            // Node modification validation
            diagramView1.Diagram.NodeStartModifying += Diagram_NodeModifyingStarted;
            // Together these two handlers reject size changes while still letting nodes move,
            // because only width and height are compared.
            diagramView1.Diagram.NodeModifying += Diagram_NodeModifying;
            // Subscribe to NodeCreated for new component creation
            diagramView1.Diagram.NodeCreated += Diagram_NodeCreated;

            // Diagram configuration
            diagramView1.Diagram.RouteLinks = true;
            diagramView1.Diagram.LinkHeadShape = null; // No arrows
            diagramView1.Diagram.DiagramLinkStyle.Stroke = new MindFusion.Drawing.SolidBrush(Color.Black);
            diagramView1.Diagram.DiagramLinkStyle.StrokeThickness = 0.75;
            diagramView1.Diagram.DiagramLinkStyle.HeadStroke = new MindFusion.Drawing.SolidBrush(Color.White);
            diagramView1.Diagram.DiagramLinkStyle.FontSize = 18;

            // Enable toolbox drag&drop
            diagramView1.AllowDrop = true;

            // Handle selection change
            diagramView1.Diagram.SelectionChanged += Diagram_SelectionChanged;

            // Bind Save/Load/Clear button events
            this.saveButton.MouseDown += saveButton_MouseDown;
            // Save, Load and Clear respond to MouseDown rather than Click, so they act as soon as
            // the button is pressed.
            this.loadButton.MouseDown += loadButton_MouseDown;
            this.clearButton.MouseDown += clearButton_MouseDown;

            // Setup sidebar components (toolbox)
            SetupToolboxComponents();

            // Initialize the MatrixSolver
            new MatrixSolver(diagramView1);

            // Load sample circuit on startup
            LoadSampleCircuit(diagramView1);
        }

        /// <summary>
        /// Loads SampleCircuit.json from the executable's folder when it exists and takes idCounter
        /// from the load result. Without the file, the diagram stays empty and idCounter keeps its
        /// value of 1.
        /// </summary>
        private void LoadSampleCircuit(DiagramView dv)
        {
            string sampleFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleCircuit.json");
            if (File.Exists(sampleFile))
            {
                idCounter = DataManager.LoadCircuit(dv.Diagram, sampleFile);
            }
        }

        /// <summary>
        /// Records the node's size when a drag begins, so later modifying events can tell a resize
        /// from a move.
        /// </summary>
        private void Diagram_NodeModifyingStarted(object sender, NodeValidationEventArgs e)
        {
            if (e.Node is ShapeNode node)
            {
                originalWidth = node.Bounds.Width;
                originalHeight = node.Bounds.Height;
            }
        }

        private void Diagram_NodeModifying(object sender, NodeValidationEventArgs e)
        {
            if (e.Node is ShapeNode node)
            {
                // A move keeps the width and height, so it passes; any change in size cancels the
                // step, so dragging a 40x40 node's corner out to 50x40 is refused.
                if (originalWidth != node.Bounds.Width || originalHeight != node.Bounds.Height)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Raises idCounter to value but never lowers it: with idCounter at 5, a call with 3 keeps
        /// 5 and a call with 8 sets 8.
        /// </summary>
        public void SetBiggestIdCounter(int value)
        {
            if (value > idCounter) idCounter = value;
        }

        private void clearButton_MouseDown(object sender, MouseEventArgs e)
        {
            // As with Load, a running simulation is stopped before its nodes are removed.
            if (CircuitSimulator.GetSimulationRunning())
            {
                CircuitSimulator.StopSimulation(diagramView1.Diagram);
                simulate_button.Text = "Simulate";
            }
            diagramView1.Diagram.ClearAll();
            componentInstances.Clear();
            // Resetting to 1 means the first node dropped after clearing gets id 2, because
            // Diagram_NodeCreated increments the counter before assigning it.
            idCounter = 1;
        }

        /// <summary>
        /// Saving leaves the simulation running, and any exception from DataManager.SaveCircuit is
        /// shown in a message box rather than propagated.
        /// </summary>
        private void saveButton_MouseDown(object sender, MouseEventArgs e)
        {
            using (var sfd = new SaveFileDialog())
            {
                sfd.Filter = "Circuit Files (*.json)|*.json|All Files (*.*)|*.*";
                sfd.Title = "Save Circuit Diagram";
                sfd.DefaultExt = "json";
                sfd.AddExtension = true;

                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        DataManager.SaveCircuit(diagramView1.Diagram, sfd.FileName);
                        MessageBox.Show("Circuit saved successfully!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error saving circuit: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// The simulation is stopped before the dialog opens, so it stays stopped even if the user
        /// cancels.
        /// </summary>
        private void loadButton_MouseDown(object sender, MouseEventArgs e)
        {
            if (CircuitSimulator.GetSimulationRunning())
            {
                CircuitSimulator.StopSimulation(diagramView1.Diagram);
                simulate_button.Text = "Simulate";
            }

            using (var ofd = new OpenFileDialog())
            {
                ofd.Filter = "Circuit Files (*.json)|*.json|All Files (*.*)|*.*";
                ofd.Title = "Open Circuit Diagram";

                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        // If LoadCircuit throws, this assignment does not happen and idCounter
                        // keeps its previous value.
                        idCounter = DataManager.LoadCircuit(diagramView1.Diagram, ofd.FileName);
                        MessageBox.Show("Circuit loaded successfully!", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error loading circuit: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the toolbox with one template node per component type, each tagged with a
        /// ComponentData whose id is 0; Diagram_NodeCreated replaces that data on each created
        /// node. Only the battery template is given explicit 100x100 bounds.
        /// </summary>
        private void SetupToolboxComponents()
        {
            // Clear the toolbox list and set icon size
            itemListComponents.ClearItems();
            itemListComponents.IconSize = new Size(50, 50);

            // Battery component
            ShapeNode batteryNode = new ShapeNode();
            batteryNode.Image = System.Drawing.Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Icons", "batterySchematic.png"));
            batteryNode.Text = "Battery";
            batteryNode.Tag = new BatteryData(0);
            batteryNode.Bounds = new Rectangle(0, 0, 100, 100);
            itemListComponents.AddItem(batteryNode);

            // Resistor component
            ShapeNode resistorNode = new ShapeNode();
            resistorNode.Image = System.Drawing.Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Icons", "resistorSchematic.png"));
            resistorNode.Text = "Resistor";
            resistorNode.Tag = new ResistorData(0);
            itemListComponents.AddItem(resistorNode);

            // LED component
            ShapeNode ledNode = new ShapeNode();
            ledNode.Image = System.Drawing.Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Icons", "ledInactiveSchematic.png"));
            ledNode.Text = "LED";
            ledNode.Tag = new LEDData(0);
            itemListComponents.AddItem(ledNode);

            // Light Bulb component
            ShapeNode bulbNode = new ShapeNode();
            bulbNode.Image = System.Drawing.Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Icons", "lightBulbInactiveSchematic.png"));
            bulbNode.Text = "Light Bulb";
            bulbNode.Tag = new LightBulbData(0);
            itemListComponents.AddItem(bulbNode);

            // Capacitor component
            ShapeNode capacitorNode = new ShapeNode();
            capacitorNode.Image = System.Drawing.Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Icons", "capacitorSchematic.png"));
            capacitorNode.Text = "Capacitor";
            capacitorNode.Tag = new CapacitorData(0);
            itemListComponents.AddItem(capacitorNode);

            // Transistor component
            ShapeNode transistorNode = new ShapeNode();
            transistorNode.Image = System.Drawing.Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Icons", "transistorSchematic.png"));
            transistorNode.Text = "Transistor";
            transistorNode.Tag = new TransistorData(0);
            itemListComponents.AddItem(transistorNode);
        }

        /// <summary>
        /// Runs for each new ShapeNode, and nodes whose Tag is not a ComponentData are left as they
        /// are.
        /// </summary>
        private void Diagram_NodeCreated(object sender, NodeEventArgs e)
        {
            if (e.Node is ShapeNode node)
            {
                ComponentData comp = node.Tag as ComponentData;
                if (comp != null)
                {
                    // Incrementing before use gives ids that start one above the current counter:
                    // with the counter at 1, the first drop gets 2 and the next gets 3.
                    idCounter++;
                    int newId = idCounter;

                    // The type chain gives the node its own instance of the tagged type with the
                    // new id. A type outside the chain leaves newComp null, so the original Tag
                    // and anchor pattern are kept.
                    ComponentData newComp = null;
                    if (comp is BatteryData)
                        newComp = new BatteryData(newId);
                    else if (comp is ResistorData)
                        newComp = new ResistorData(newId);
                    else if (comp is LEDData)
                        newComp = new LEDData(newId);
                    else if (comp is LightBulbData)
                        newComp = new LightBulbData(newId);
                    else if (comp is CapacitorData)
                        newComp = new CapacitorData(newId);
                    else if (comp is TransistorData)
                        newComp = new TransistorData(newId);

                    if (newComp != null)
                    {
                        node.Tag = newComp;
                        // The anchor pattern comes from the new data, so links attach at that
                        // component's tagged terminals.
                        node.AnchorPattern = newComp.NodeAnchorPoints;
                    }

                    // Every component node is sized to 40x40 at its current position, even when no
                    // matching type was found.
                    node.Bounds = new RectangleF(node.Bounds.X, node.Bounds.Y, 40, 40);
                    node.Text = null; // Cleaner look without label
                }
            }
        }

        /// <summary>
        /// Shows a property adapter only when exactly one ShapeNode carrying ComponentData is
        /// selected, choosing the adapter by ClassName. Any other selection clears the grid,
        /// including several items, a link or an unknown class name.
        /// </summary>
        private void Diagram_SelectionChanged(object sender, EventArgs e)
        {
            DiagramItemCollection items = diagramView1.Diagram.Selection.Items;

            if (items.Count == 1)
            {
                if (items[0] is ShapeNode node)
                {
                    ComponentData comp = node.Tag as ComponentData;
                    if (comp != null)
                    {
                        if (comp.ClassName == "Resistor")
                        {
                            propertyGrid1.SelectedObject = new ResistorPropertyAdapter(comp);
                            return;
                        }
                        if (comp.ClassName == "LED")
                        {
                            propertyGrid1.SelectedObject = new LEDPropertyAdapter(comp);
                            return;
                        }
                        if (comp.ClassName == "Battery")
                        {
                            propertyGrid1.SelectedObject = new BatteryPropertyAdapter(comp);
                            return;
                        }
                        if (comp.ClassName == "Transistor")
                        {
                            propertyGrid1.SelectedObject = new TransistorPropertyAdapter(comp);
                            return;
                        }
                        if (comp.ClassName == "LightBulb")
                        {
                            propertyGrid1.SelectedObject = new LightBulbPropertyAdapter(comp);
                            return;
                        }
                        if (comp.ClassName == "Capacitor")
                        {
                            propertyGrid1.SelectedObject = new CapacitorPropertyAdapter(comp);
                            return;
                        }
                    }
                }
            }
            propertyGrid1.SelectedObject = null;
        }

        /// <summary>
        /// Toggles the simulation using CircuitSimulator's running flag, switching the button
        /// caption before calling the simulator.
        /// </summary>
        private void simulateClick(object sender, EventArgs e)
        {
            if (!CircuitSimulator.GetSimulationRunning())
            {
                simulate_button.Text = "Stop";
                CircuitSimulator.RunSimulation(diagramView1.Diagram);
            }
            else
            {
                simulate_button.Text = "Simulate";
                CircuitSimulator.StopSimulation(diagramView1.Diagram);
            }
        }

        // Keyboard shortcut for rotation
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // R rotates the single selected node by 90 degrees and Shift+R by -90 degrees.
            if (keyData == Keys.R || keyData == (Keys.R | Keys.Shift))
            {
                DiagramItemCollection selectedItems = diagramView1.Diagram.Selection.Items;
                if (selectedItems.Count == 1 && selectedItems[0] is ShapeNode node)
                {
                    float angleDelta = (keyData == (Keys.R | Keys.Shift)) ? -90 : 90;
                    // The C# remainder keeps the sign, so the angle stays above -360 and below
                    // 360: 270 + 90 gives 0, and 0 - 90 gives -90.
                    node.RotationAngle = (node.RotationAngle + angleDelta) % 360;
                    // Returning true consumes the key so it goes no further. When no single node
                    // is selected, the key falls through to the base handling.
                    return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: the diagram view fills the centre, the left panel holds the toolbox
        /// above a Save/Load/Clear strip, and the right panel holds the property grid above the
        /// Simulate button, whose Click is wired here to simulateClick.
        /// </summary>
        private void InitializeComponent()
        {
            this.diagramView1 = new DiagramView();
            this.panel1 = new Panel();
            this.itemListComponents = new ItemListView();
            this.panel3 = new Panel();
            this.clearButton = new Button();
            this.saveButton = new Button();
            this.loadButton = new Button();
            this.simulate_button = new Button();
            this.panel2 = new Panel();
            this.propertyGrid1 = new PropertyGrid();
            this.panel1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // diagramView1
            // 
            this.diagramView1.Dock = DockStyle.Fill;
            this.diagramView1.LicenseKey = null;
            this.diagramView1.Location = new Point(0, 0);
            this.diagramView1.Margin = new Padding(3, 4, 3, 4);
            this.diagramView1.Name = "diagramView1";
            this.diagramView1.Size = new Size(914, 600);
            this.diagramView1.TabIndex = 0;
            this.diagramView1.Text = "diagramView1";
            this.diagramView1.XmlClipboard = true;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.itemListComponents);
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Dock = DockStyle.Left;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Margin = new Padding(3, 4, 3, 4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(229, 600);
            this.panel1.TabIndex = 1;
            // 
            // itemListComponents
            // 
            this.itemListComponents.Dock = DockStyle.Fill;
            this.itemListComponents.Location = new Point(0, 0);
            this.itemListComponents.Margin = new Padding(5, 4, 5, 4);
            this.itemListComponents.Name = "itemListComponents";
            this.itemListComponents.Size = new Size(229, 565);
            this.itemListComponents.TabIndex = 9;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.clearButton);
            this.panel3.Controls.Add(this.saveButton);
            this.panel3.Controls.Add(this.loadButton);
            this.panel3.Dock = DockStyle.Bottom;
            this.panel3.Location = new Point(0, 565);
            this.panel3.Margin = new Padding(3, 4, 3, 4);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Size(229, 35);
            this.panel3.TabIndex = 8;
            // 
            // clearButton
            // 
            this.clearButton.Location = new Point(160, 0);
            this.clearButton.Margin = new Padding(3, 4, 3, 4);
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new Size(69, 33);
            this.clearButton.TabIndex = 8;
            this.clearButton.Text = "Clear";
            this.clearButton.UseVisualStyleBackColor = true;
            // 
            // saveButton
            // 
            this.saveButton.Location = new Point(6, 0);
            this.saveButton.Margin = new Padding(3, 4, 3, 4);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new Size(69, 33);
            this.saveButton.TabIndex = 6;
            this.saveButton.Text = "Save";
            this.saveButton.UseVisualStyleBackColor = true;
            // 
            // loadButton
            // 
            this.loadButton.Location = new Point(85, 0);
            this.loadButton.Margin = new Padding(3, 4, 3, 4);
            this.loadButton.Name = "loadButton";
            this.loadButton.Size = new Size(69, 33);
            this.loadButton.TabIndex = 7;
            this.loadButton.Text = "Load";
            this.loadButton.UseVisualStyleBackColor = true;
            // 
            // simulate_button
            // 
            this.simulate_button.Dock = DockStyle.Bottom;
            this.simulate_button.Location = new Point(0, 527);
            this.simulate_button.Margin = new Padding(3, 4, 3, 4);
            this.simulate_button.Name = "simulate_button";
            this.simulate_button.Size = new Size(229, 73);
            this.simulate_button.TabIndex = 2;
            this.simulate_button.Text = "Simulate";
            this.simulate_button.UseVisualStyleBackColor = true;
            this.simulate_button.Click += new EventHandler(this.simulateClick);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.propertyGrid1);
            this.panel2.Controls.Add(this.simulate_button);
            this.panel2.Dock = DockStyle.Right;
            this.panel2.Location = new Point(685, 0);
            this.panel2.Margin = new Padding(3, 4, 3, 4);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(229, 600);
            this.panel2.TabIndex = 3;
            // 
            // propertyGrid1
            // 
            this.propertyGrid1.Dock = DockStyle.Top;
            this.propertyGrid1.Location = new Point(0, 0);
            this.propertyGrid1.Margin = new Padding(3, 4, 3, 4);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.Size = new Size(229, 519);
            this.propertyGrid1.TabIndex = 3;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(8F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(914, 600);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.diagramView1);
            this.Margin = new Padding(3, 4, 3, 4);
            this.Name = "MainForm";
            this.Text = "MindFusion.Diagramming sample: Circuit Designer";
            this.panel1.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
