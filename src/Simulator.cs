using System;
using System.Collections.Generic;
using System.Linq;

namespace LogicSim
{
    /// <summary>
    /// Moves values between the items of a circuit. A net is the set of pins joined by
    /// connections and through wires; the pins that drive it give its value, the other pins on
    /// it read that value, and an item whose inputs change evaluates again, until nothing
    /// changes.
    /// </summary>
    internal class Simulator
    {
        /// <summary>
        /// Evaluations after which a circuit that never settles is stopped.
        /// </summary>
        public const int MaxEvaluations = 10000;

        /// <summary>
        /// Both-way pins of items other than wires that their own item's Evaluate has written:
        /// they drive their nets from then on.
        /// </summary>
        private HashSet<Pin> _driving = new HashSet<Pin>();

        /// <summary>
        /// Resolves two values driven onto one line: Z yields to any other value, equal values
        /// stay, and differing values give E.
        /// </summary>
        public static TriState Resolve(TriState a, TriState b)
        {
            if (a == TriState.Z || a == b)
                return b;
            if (b == TriState.Z)
                return a;
            return TriState.Error;
        }

        /// <summary>
        /// Evaluates the items until the circuit settles, then marks the items with a pin on a
        /// net holding E.
        /// </summary>
        /// <returns>False when the circuit did not settle within MaxEvaluations</returns>
        public bool Run(IEnumerable<CircuitItem> items)
        {
            Dictionary<Pin, List<Pin>> nets = BuildNets(items);
            Queue<CircuitItem> queue = new Queue<CircuitItem>(items);
            HashSet<CircuitItem> queued = new HashSet<CircuitItem>(items);

            // Each net first reads what its drivers give it now; one that nothing drives reads Z.
            foreach (List<Pin> net in nets.Values.Distinct())
            {
                Propagate(net, queue, queued);
            }

            for (int evaluations = 0; queue.Count > 0 && evaluations < MaxEvaluations; evaluations++)
            {
                CircuitItem item = queue.Dequeue();
                queued.Remove(item);
                Evaluate(item);
                foreach (Pin p in item.Pins)
                {
                    if (Drives(p))
                        Propagate(nets[p], queue, queued);
                }
            }

            foreach (CircuitItem item in items)
            {
                item.Error = false;
            }
            foreach (List<Pin> net in nets.Values.Distinct())
            {
                TriStateList value = Resolve(net);
                if (value != null && value.Contains(TriState.Error))
                {
                    foreach (Pin p in net)
                    {
                        p.Parent.Error = true;
                    }
                }
            }
            return queue.Count == 0;
        }

        /// <summary>
        /// Gets the net of every pin of the items, keyed by pin.
        /// </summary>
        private static Dictionary<Pin, List<Pin>> BuildNets(IEnumerable<CircuitItem> items)
        {
            Dictionary<Pin, List<Pin>> nets = new Dictionary<Pin, List<Pin>>();
            foreach (CircuitItem item in items)
            {
                foreach (Pin start in item.Pins)
                {
                    if (nets.ContainsKey(start))
                        continue;
                    List<Pin> net = new List<Pin>();
                    Stack<Pin> todo = new Stack<Pin>();
                    nets.Add(start, net);
                    todo.Push(start);
                    while (todo.Count > 0)
                    {
                        Pin p = todo.Pop();
                        net.Add(p);
                        // A connection may still hold a pin its item has rebuilt since; the
                        // item's pin of that name stands for it.
                        List<Pin> next = p.Connections.Select(c => c.Parent.Pins[c.Name]).Where(c => c != null).ToList();
                        if (p.Parent is Wire)
                            next.AddRange(p.Parent.Pins);
                        foreach (Pin n in next)
                        {
                            if (!nets.ContainsKey(n))
                            {
                                nets.Add(n, net);
                                todo.Push(n);
                            }
                        }
                    }
                }
            }
            return nets;
        }

        /// <summary>
        /// Whether <paramref name="p"/> drives its net: an output, or a both-way pin its item
        /// has written. Wires only carry their net's value.
        /// </summary>
        private bool Drives(Pin p)
        {
            if (p.Parent is Wire)
                return false;
            Direction d = p.Parent.GetPinDataDirection(p);
            return d == Direction.Out || (d == Direction.Both && _driving.Contains(p));
        }

        /// <summary>
        /// Evaluates <paramref name="item"/>, noting the both-way pins it writes as drivers.
        /// </summary>
        private void Evaluate(CircuitItem item)
        {
            EventHandler written = delegate(object sender, EventArgs e) { _driving.Add((Pin)sender); };
            foreach (Pin p in item.Pins)
            {
                p.ValueChanged += written;
            }
            try
            {
                item.Evaluate();
            }
            finally
            {
                foreach (Pin p in item.Pins)
                {
                    p.ValueChanged -= written;
                }
            }
        }

        /// <summary>
        /// Gives the net's value to the pins on it that do not drive it, and queues the items
        /// whose pins change.
        /// </summary>
        private void Propagate(List<Pin> net, Queue<CircuitItem> queue, HashSet<CircuitItem> queued)
        {
            TriStateList value = Resolve(net);
            foreach (Pin p in net)
            {
                if (Drives(p))
                    continue;
                string old = p.ValueAsString;
                p.Values = value ?? TriStateList.GetStateArray(p.Values.Count, TriState.Z);
                if (p.ValueAsString != old && queued.Add(p.Parent))
                    queue.Enqueue(p.Parent);
            }
        }

        /// <summary>
        /// Gets the value the drivers of <paramref name="net"/> give it, bit by bit, or null when
        /// nothing drives it.
        /// </summary>
        private TriStateList Resolve(List<Pin> net)
        {
            TriStateList result = null;
            foreach (Pin p in net)
            {
                if (!Drives(p))
                    continue;
                if (result == null)
                {
                    result = p.Values.Clone();
                    continue;
                }
                for (int i = 0; i < p.Values.Count; i++)
                {
                    if (i < result.Count)
                        result[i] = Resolve(result[i], p.Values[i]);
                    else
                        result.Add(p.Values[i]);
                }
            }
            return result;
        }
    }
}
