/*
 * Solves the DC state of a drawn circuit once a second and writes each wire's voltage onto its
 * link. RunSimulation finds the first Battery node and walks every node reachable from it through
 * links. It groups the link ends into junctions of equal voltage and hands them to
 * StartSimulationLoop, which keeps them in static fields and drives RunSimulationTick from a
 * WinForms timer. A tick builds a modified nodal analysis matrix with one row per junction plus
 * one per battery, stamps each component type into it and solves it with MatrixSolver.
 * StopSimulation clears the flag, the labels and component activation and drops the stored
 * network, so RunSimulation must run again before a restart.
 */
using MindFusion.Diagramming;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CircuitDesigner
{
    public class CircuitSimulator
    {
        /// <summary>
        /// Shared by the timer handler and StopSimulation; a tick does nothing while it is false.
        /// </summary>
        private static bool simulationRunning = false;
        /// <summary>
        /// Nodes reachable from the battery chosen by RunSimulation; null before that and after
        /// StopSimulation.
        /// </summary>
        private static List<ShapeNode> currentComponents = null;
        /// <summary>
        /// Junction list whose positions are the matrix row and column indices used by every tick.
        /// </summary>
        private static List<CircuitJunction> currentJunctions = null;
        /// <summary>
        /// Created by the first StartSimulationLoop and reused afterwards; StopSimulation only
        /// stops it.
        /// </summary>
        private static Timer simulationTimer = null;
        private static Diagram currentDiagram = null;
        /// <summary>
        /// A set of component terminals joined by wires, so they share one voltage; a terminal is a
        /// node plus one of its anchor indexes.
        /// </summary>
        public class CircuitJunction
        {
            /// <summary>
            /// Numbered in creation order; merges remove junctions without renumbering, so Ids can
            /// have gaps, and the simulator uses list positions instead.
            /// </summary>
            public int Id { get; set; }
            public List<(ShapeNode node, int anchorIndex)> ConnectedTerminals = new List<(ShapeNode node, int anchorIndex)>();
            public List<DiagramLink> ConnectedLinks = new List<DiagramLink>();
        }

        /// <summary>
        /// Each link puts its origin terminal and its destination terminal into the same junction,
        /// and terminalMap finds the junction a terminal already belongs to. Example: link A joins
        /// (R1,1)-(R2,0) and makes J1, link B joins (R3,0)-(R4,1) and makes J2, then link C joining
        /// (R1,1)-(R3,0) finds both and folds J2 into J1.
        /// </summary>
        private static List<CircuitJunction> IdentifyJunctions(List<DiagramLink> links, List<ShapeNode> components)
        {
            List<CircuitJunction> junctions = new List<CircuitJunction>();
            int currentId = 1;
            Dictionary<(ShapeNode, int), CircuitJunction> terminalMap = new Dictionary<(ShapeNode, int), CircuitJunction>();
            foreach (var link in links)
            {
                ShapeNode originNode = link.Origin as ShapeNode;
                int originIdx = link.OriginAnchor;
                ShapeNode destNode = link.Destination as ShapeNode;
                int destIdx = link.DestinationAnchor;
                CircuitJunction linkJunction = null;
                bool hasOrigin = originNode != null && terminalMap.ContainsKey((originNode, originIdx));
                bool hasDest = destNode != null && terminalMap.ContainsKey((destNode, destIdx));
                // Both ends are already known; if they lie in different junctions, this wire
                // connects them, so the second is merged into the first.
                if (hasOrigin && hasDest)
                {
                    CircuitJunction j1 = terminalMap[(originNode, originIdx)];
                    CircuitJunction j2 = terminalMap[(destNode, destIdx)];
                    if (j1 != j2)
                    {
                        j1.ConnectedLinks.AddRange(j2.ConnectedLinks);
                        j1.ConnectedTerminals.AddRange(j2.ConnectedTerminals);
                        // Every terminal moved over from j2 must now map to j1, or later links
                        // touching those terminals would reach the removed junction.
                        foreach (var t in j2.ConnectedTerminals)
                        {
                            terminalMap[t] = j1;
                        }
                        // Only the merged-away junction leaves the list; j1 keeps its Id.
                        junctions.Remove(j2);
                    }
                    linkJunction = j1;
                }
                else if (hasOrigin)
                {
                    linkJunction = terminalMap[(originNode, originIdx)];
                }
                else if (hasDest)
                {
                    linkJunction = terminalMap[(destNode, destIdx)];
                }
                else
                {
                    // Neither end has been seen yet, so the link starts a new junction.
                    linkJunction = new CircuitJunction { Id = currentId++ };
                    junctions.Add(linkJunction);
                }
                if (!linkJunction.ConnectedLinks.Contains(link))
                    linkJunction.ConnectedLinks.Add(link);
                // An end that is not a ShapeNode adds no terminal, but the link still belongs to
                // the junction.
                if (originNode != null)
                {
                    var originTuple = (originNode, originIdx);
                    if (!linkJunction.ConnectedTerminals.Contains(originTuple))
                    {
                        linkJunction.ConnectedTerminals.Add(originTuple);
                        terminalMap[originTuple] = linkJunction;
                    }
                }
                if (destNode != null)
                {
                    var destTuple = (destNode, destIdx);
                    if (!linkJunction.ConnectedTerminals.Contains(destTuple))
                    {
                        linkJunction.ConnectedTerminals.Add(destTuple);
                        terminalMap[destTuple] = linkJunction;
                    }
                }
            }
            return junctions;
        }

        /// <summary>
        /// Also called by StartSimulationLoop and StopSimulation; the flag alone neither starts nor
        /// stops the timer.
        /// </summary>
        public static void SetSimulationRunning(bool flag)
        {
            simulationRunning = flag;
        }

        public static bool GetSimulationRunning()
        {
            return simulationRunning;
        }

        public static void StopSimulation(Diagram diagram)
        {
            // The flag is cleared first, so a tick handler that runs afterward takes its stop
            // branch instead of passing the lists that are nulled below.
            SetSimulationRunning(false);
            if (simulationTimer != null)
            {
                simulationTimer.Stop();
            }

            // Every link in the diagram loses its text, including links outside the simulated
            // network.
            foreach (var link in diagram.Links)
            {
                link.Text = "";
            }

            if (currentComponents != null)
            {
                // Only components of the last run are deactivated; nodes added since then are not
                // visited.
                foreach (var shapeNode in currentComponents)
                {
                    if (shapeNode.Tag is ComponentData cData)
                    {
                        cData.Deactivate(shapeNode);
                    }
                }
            }
            currentComponents = null;
            currentJunctions = null;
        }

        /// <summary>
        /// Only the first Battery found in diagram.Nodes seeds the search, so a separate circuit
        /// not linked to it is not simulated; other batteries inside the reached network still get
        /// their own equation rows each tick.
        /// </summary>
        public static void RunSimulation(Diagram diagram)
        {
            ShapeNode batteryNode = null;
            foreach (var node in diagram.Nodes)
            {
                if (node is ShapeNode sn && sn.Tag is ComponentData data && data.ClassName == "Battery")
                {
                    batteryNode = sn;
                    break;
                }
            }
            // Without a battery nothing is stored and no simulation starts.
            if (batteryNode == null)
            {
                return;
            }

            var (componentsInCircuit, linksInCircuit) = MapOutCircuitNetwork(batteryNode, diagram);
            currentComponents = componentsInCircuit;
            // Junctions are built only from links inside that network.
            List<CircuitJunction> junctions = IdentifyJunctions(linksInCircuit, componentsInCircuit);
            currentJunctions = junctions;
            // A network without links has no junctions; its components stay stored, but the loop
            // is not started.
            if (junctions.Count == 0)
            {
                return;
            }
            StartSimulationLoop(diagram);
        }

        /// <summary>
        /// Breadth-first walk from startNode over links in either direction: each link is taken
        /// once, and a node is queued only the first time it is reached. A link whose far end is
        /// not a ShapeNode is recorded but leads nowhere.
        /// </summary>
        private static (List<ShapeNode> components, List<DiagramLink> linkList) MapOutCircuitNetwork(ShapeNode startNode, Diagram diagram)
        {
            HashSet<ShapeNode> componentSet = new HashSet<ShapeNode>();
            HashSet<DiagramLink> linkSet = new HashSet<DiagramLink>();
            Queue<ShapeNode> queue = new Queue<ShapeNode>();
            queue.Enqueue(startNode);
            componentSet.Add(startNode);
            while (queue.Count > 0)
            {
                ShapeNode current = queue.Dequeue();
                var connectedLinks = current.GetAllLinks();
                foreach (DiagramLink link in connectedLinks)
                {
                    if (!linkSet.Contains(link))
                    {
                        linkSet.Add(link);
                        // Links are treated as undirected: whichever end is not the current node
                        // is the neighbour.
                        ShapeNode neighbor = link.Origin == current ? link.Destination as ShapeNode : link.Origin as ShapeNode;
                        if (neighbor != null && !componentSet.Contains(neighbor))
                        {
                            componentSet.Add(neighbor);
                            queue.Enqueue(neighbor);
                        }
                    }
                }
            }
            return (componentSet.ToList(), linkSet.ToList());
        }

        /// <summary>
        /// Returns the list position, not the Id, of the junction holding the given terminal; that
        /// position doubles as the terminal's matrix row and column. A result of -1 means the
        /// anchor has no link in the network. The scan is linear over all terminals and runs
        /// several times per component on every pass.
        /// </summary>
        private static int GetJunctionIndexOfTerminal(ShapeNode targetComponent, int targetAnchorIndex, List<CircuitJunction> junctions)
        {
            for (int i = 0; i < junctions.Count; i++)
            {
                foreach (var tuple in junctions[i].ConnectedTerminals)
                {
                    if (tuple.node == targetComponent && tuple.anchorIndex == targetAnchorIndex)
                        return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Each tick rebuilds and solves the matrix five times so transistor state from one pass
        /// feeds the next; capacitor voltage advances once a tick, by the last pass.
        /// </summary>
        public static void RunSimulationTick(List<ShapeNode> components, List<CircuitJunction> junctions, Diagram diagram)
        {
            // Returns at once when the flag is off, as after StopSimulation.
            if (!simulationRunning)
            {
                return;
            }
            int junctionCount = junctions.Count;
            if (junctionCount == 0)
            {
                return;
            }
            // Unknowns 0..junctionCount-1 are junction voltages; the rest hold one extra variable
            // per Battery, used by that battery's equation row.
            int batteryCount = components.Count(c => c.Tag is ComponentData cData && cData.ClassName == "Battery");
            int unknownCount = junctionCount + batteryCount;
            // Starts at zero on every tick, so the first pass sees 0 V everywhere and every
            // transistor begins it in cutoff; later passes read the previous pass's solution.
            double[] currentVoltages = new double[unknownCount];
            int iterations = 5;
            for (int iter = 0; iter < iterations; iter++)
            {
                double[,] matrix = new double[unknownCount, unknownCount];
                double[] results = new double[unknownCount];
                int extraEqIndex = junctionCount;
                // The reference junction is the one holding anchor 0 of the first connected
                // battery, else 0. Every stamp below leaves its row and column untouched, so the
                // other equations treat its voltage as 0 V.
                int refJunction = 0;
                foreach (var cs in components)
                {
                    if (cs.Tag is ComponentData cData && cData.ClassName == "Battery")
                    {
                        int refTerminal = GetJunctionIndexOfTerminal(cs, 0, junctions);
                        if (refTerminal != -1)
                        {
                            refJunction = refTerminal;
                            break;
                        }
                    }
                }
                foreach (var cs in components)
                {
                    if (cs.Tag is ComponentData cData && cData.ClassName == "Battery")
                    {
                        int posTerminal = GetJunctionIndexOfTerminal(cs, 0, junctions);
                        int negTerminal = GetJunctionIndexOfTerminal(cs, 1, junctions);
                        if (posTerminal != -1 && negTerminal != -1)
                        {
                            // Battery row: V(anchor-1 junction) − V(anchor-0 junction) + 1e-8·x =
                            // emf, and x enters those two junctions' rows with opposite signs.
                            // With the default 9.0 and anchor 0 on the reference, the anchor-1
                            // junction lands near 9 V.
                            int extraIdx = extraEqIndex++;
                            double epsilon = 1e-8;
                            // The small diagonal term keeps this row's diagonal entry nonzero,
                            // since the battery's own variable otherwise has no coefficient there.
                            matrix[extraIdx, extraIdx] = epsilon;
                            if (negTerminal != refJunction)
                            {
                                matrix[extraIdx, negTerminal] = 1;
                                matrix[negTerminal, extraIdx] = 1;
                            }
                            if (posTerminal != refJunction)
                            {
                                matrix[extraIdx, posTerminal] = -1;
                                matrix[posTerminal, extraIdx] = -1;
                            }
                            double emf = cData.CustomProperties.Length > 0 ? cData.CustomProperties[0] : 9.0;
                            results[extraIdx] = emf;
                        }
                    }
                }
                foreach (var cs in components)
                {
                    if (cs.Tag is ComponentData cData && cData.ClassName == "Resistor")
                    {
                        double resistanceValue = cData.CustomProperties.Length > 0 ? cData.CustomProperties[0] : 100.0;
                        // Resistors stamp conductance 1/R between their two junctions; the default
                        // 100 gives 0.01. Zero ohms becomes 1e-8, i.e. 1e8 S, instead of dividing
                        // by zero.
                        if (resistanceValue == 0)
                            resistanceValue = 1e-8;
                        double conductance = 1.0 / resistanceValue;
                        int term1 = GetJunctionIndexOfTerminal(cs, 0, junctions);
                        int term2 = GetJunctionIndexOfTerminal(cs, 1, junctions);
                        if (term2 != -1 && term1 != -1)
                        {
                            if (term2 != refJunction)
                                matrix[term2, term2] += conductance;
                            if (term1 != refJunction)
                                matrix[term1, term1] += conductance;
                            // Off-diagonal entries are written only when neither end is the
                            // reference, matching the untouched reference row and column.
                            if (term2 != refJunction && term1 != refJunction)
                            {
                                matrix[term2, term1] -= conductance;
                                matrix[term1, term2] -= conductance;
                            }
                        }
                    }
                }
                foreach (var cs in components)
                {
                    if (cs.Tag is ComponentData cData && cData.ClassName == "Capacitor")
                    {
                        // The capacitor is a companion model: conductance C/Δt with Δt fixed at 1,
                        // in parallel with a current source of LastVoltage·C/Δt. The property is
                        // in microfarads, so the default 100 gives 1e-4 S, and a LastVoltage of 5
                        // V adds 5e-4 A.
                        double cValue = (cData.CustomProperties.Length > 0 ? cData.CustomProperties[0] : 100.0) * 1e-6;
                        double timeStep = 1.0;
                        double gEquivalent = cValue / timeStep;
                        int term1 = GetJunctionIndexOfTerminal(cs, 0, junctions);
                        int term2 = GetJunctionIndexOfTerminal(cs, 1, junctions);
                        if (term2 != -1 && term1 != -1)
                        {
                            double previousVoltage = 0;
                            if (cData is CapacitorData capData)
                            {
                                previousVoltage = capData.LastVoltage;
                            }
                            double currentSource = previousVoltage * gEquivalent;
                            if (term2 != refJunction)
                                matrix[term2, term2] += gEquivalent;
                            if (term1 != refJunction)
                                matrix[term1, term1] += gEquivalent;
                            if (term2 != refJunction && term1 != refJunction)
                            {
                                matrix[term2, term1] -= gEquivalent;
                                matrix[term1, term2] -= gEquivalent;
                            }
                            // The source adds current to the anchor-1 junction and takes it from
                            // the anchor-0 junction, the same orientation as LastVoltage.
                            if (term2 != refJunction)
                                results[term2] += currentSource;
                            if (term1 != refJunction)
                                results[term1] -= currentSource;
                        }
                    }
                }
                foreach (var cs in components)
                {
                    if (cs.Tag is ComponentData cData && (cData.ClassName == "LED" || cData.ClassName == "LightBulb"))
                    {
                        // LEDs and bulbs are stamped as a fixed 10 Ω (0.1 S), whatever their
                        // properties or activation state.
                        double resistanceActive = 10.0;
                        if (resistanceActive == 0)
                            resistanceActive = 1e-8;
                        double conductanceActive = 1.0 / resistanceActive;
                        int term1 = GetJunctionIndexOfTerminal(cs, 0, junctions);
                        int term2 = GetJunctionIndexOfTerminal(cs, 1, junctions);
                        if (term2 != -1 && term1 != -1)
                        {
                            if (term2 != refJunction)
                                matrix[term2, term2] += conductanceActive;
                            if (term1 != refJunction)
                                matrix[term1, term1] += conductanceActive;
                            if (term2 != refJunction && term1 != refJunction)
                            {
                                matrix[term2, term1] -= conductanceActive;
                                matrix[term1, term2] -= conductanceActive;
                            }
                        }
                    }
                }
                foreach (var cs in components)
                {
                    if (cs.Tag is ComponentData cData && cData.ClassName == "Transistor")
                    {
                        // Anchors 0, 1 and 2 are the base, collector and emitter.
                        int baseJ = GetJunctionIndexOfTerminal(cs, 0, junctions);
                        int collectorJ = GetJunctionIndexOfTerminal(cs, 1, junctions);
                        int emitterJ = GetJunctionIndexOfTerminal(cs, 2, junctions);

                        if (baseJ != -1 && collectorJ != -1 && emitterJ != -1)
                        {
                            // Voltages come from the previous pass, not from the matrix being
                            // built now.
                            double vBase = (baseJ >= 0 && baseJ < currentVoltages.Length) ? currentVoltages[baseJ] : 0;
                            double vCollector = (collectorJ >= 0 && collectorJ < currentVoltages.Length) ? currentVoltages[collectorJ] : 0;
                            double vEmitter = (emitterJ >= 0 && emitterJ < currentVoltages.Length) ? currentVoltages[emitterJ] : 0;

                            // Properties in order are beta (25), base-emitter turn-on voltage (0.7
                            // V) and on resistance (2 Ω); a non-positive on resistance becomes
                            // 1e-8 Ω.
                            double beta = cData.CustomProperties.Length > 0 ? cData.CustomProperties[0] : 25.0;
                            double vbeOn = cData.CustomProperties.Length > 1 ? cData.CustomProperties[1] : 0.7;
                            double rOn = cData.CustomProperties.Length > 2 ? cData.CustomProperties[2] : 2.0;
                            if (rOn <= 0)
                                rOn = 1e-8;

                            double vbe = vBase - vEmitter;
                            double vce = vCollector - vEmitter;

                            // Cutoff while vbe is below vbeOn; otherwise Active if vce exceeds 0.2
                            // V, else Saturation.
                            string state = "Cutoff";
                            if (vbe >= vbeOn)
                            {
                                state = vce > 0.2 ? "Active" : "Saturation";
                            }

                            // The transistor is two conductances, base-emitter and
                            // collector-emitter; at 1e-7 S both are nearly open in cutoff.
                            double gbe = 1e-7;
                            double gce = 1e-7;
                            double gSat = 1.0 / rOn;

                            if (state == "Saturation")
                            {
                                gbe = 0.1;
                                gce = gSat;
                            }
                            else if (state == "Active")
                            {
                                gbe = 0.1;
                                // Example: vbe 0.8 V with vbeOn 0.7 and beta 25 gives 0.1 × 25 =
                                // 2.5 S, clipped to gSat = 0.5 S for rOn 2 Ω; vbe exactly at vbeOn
                                // is raised to the 1e-7 floor.
                                gce = Math.Min(Math.Max((vbe - vbeOn) * beta, 1e-7), gSat);
                            }

                            if (baseJ != refJunction)
                                matrix[baseJ, baseJ] += gbe;
                            if (emitterJ != refJunction)
                                matrix[emitterJ, emitterJ] += gbe;
                            if (baseJ != refJunction && emitterJ != refJunction)
                            {
                                matrix[baseJ, emitterJ] -= gbe;
                                matrix[emitterJ, baseJ] -= gbe;
                            }

                            if (collectorJ != refJunction)
                                matrix[collectorJ, collectorJ] += gce;
                            if (emitterJ != refJunction)
                                matrix[emitterJ, emitterJ] += gce;
                            if (collectorJ != refJunction && emitterJ != refJunction)
                            {
                                matrix[collectorJ, emitterJ] -= gce;
                                matrix[emitterJ, collectorJ] -= gce;
                            }
                        }
                    }
                }
                // Activation is checked before this pass is solved, so it uses the previous pass's
                // voltages: zeros on the first pass and the fourth pass's solution on the last. An
                // unconnected terminal reads 0 V.
                foreach (var cs in components)
                {
                    if (cs.Tag is ComponentData cData && (cData.ClassName == "LED" || cData.ClassName == "LightBulb"))
                    {
                        int term1 = GetJunctionIndexOfTerminal(cs, 0, junctions);
                        int term2 = GetJunctionIndexOfTerminal(cs, 1, junctions);
                        double v1 = (term1 >= 0 && term1 < currentVoltages.Length) ? currentVoltages[term1] : 0;
                        double v2 = (term2 >= 0 && term2 < currentVoltages.Length) ? currentVoltages[term2] : 0;
                        double voltageDrop = v1 - v2;
                        cData.CheckActivation(voltageDrop, cs);
                    }
                }
                // The solution replaces currentVoltages and feeds the next pass's transistor and
                // activation steps and the labels after the loop.
                currentVoltages = MatrixSolver.SolveMatrix(matrix, results);
                foreach (var cs in components)
                {
                    if (cs.Tag is ComponentData cData && cData.ClassName == "Capacitor")
                    {
                        int term1 = GetJunctionIndexOfTerminal(cs, 0, junctions);
                        int term2 = GetJunctionIndexOfTerminal(cs, 1, junctions);
                        if (term2 != -1 && term1 != -1 && iter == iterations - 1)
                        {
                            double v2 = (term2 >= 0 && term2 < currentVoltages.Length) ? currentVoltages[term2] : 0;
                            double v1 = (term1 >= 0 && term1 < currentVoltages.Length) ? currentVoltages[term1] : 0;
                            if (cData is CapacitorData capData)
                            {
                                // Stored as V(anchor 1) − V(anchor 0), the orientation the
                                // companion source stamp above expects.
                                capData.LastVoltage = v2 - v1;
                            }
                        }
                    }
                }
            }
            // Each link found in a junction is labelled with that junction's voltage, e.g. 4.5
            // becomes "4.50V"; links outside the network keep their current text.
            foreach (var link in diagram.Links)
            {
                var junction = junctions.Find(j => j.ConnectedLinks.Contains(link));
                if (junction != null)
                {
                    int index = junctions.IndexOf(junction);
                    double voltageOfLink = (index >= 0 && index < currentVoltages.Length) ? currentVoltages[index] : 0;
                    
                    link.Text = string.Format("{0:F2}V", voltageOfLink);
                    link.TextBrush = new MindFusion.Drawing.SolidBrush(System.Drawing.Color.Orange);
                    link.TextStyle = LinkTextStyle.MiddleAbove;
                }
            }
        }

        public static void StartSimulationLoop(Diagram diagram)
        {
            // RunSimulation must have stored the network first; otherwise this returns without
            // setting the flag.
            if (currentJunctions == null || currentComponents == null)
            {
                return;
            }
            SetSimulationRunning(true);
            // The timer and its handler are created once; the handler reads the diagram of the
            // latest start.
            currentDiagram = diagram;
            if (simulationTimer == null)
            {
                simulationTimer = new System.Windows.Forms.Timer();
                // A WinForms timer, so each tick runs on the UI thread every 1000 ms.
                simulationTimer.Interval = 1000;
                simulationTimer.Tick += (sender, e) =>
                {
                    if (GetSimulationRunning())
                    {
                        currentDiagram.Invalidate();
                        RunSimulationTick(currentComponents, currentJunctions, currentDiagram);
                    }
                    else
                    {
                        // The handler stops its own timer once the flag has been cleared.
                        simulationTimer.Stop();
                    }
                };
            }
            simulationTimer.Start();
            diagram.Invalidate();
            // The first tick runs immediately instead of after one interval.
            RunSimulationTick(currentComponents, currentJunctions, diagram);
        }
    }
}
