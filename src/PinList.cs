using System.Collections.ObjectModel;

namespace LogicSim
{
    /// <summary>
    /// The pins of an item, reachable by position or by name. A pin added here belongs to the
    /// list's owner.
    /// </summary>
    public class PinList : Collection<Pin>
    {
        private CircuitItem _owner;

        public PinList(CircuitItem owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Gets the pin with the given name, or null when the owner has none.
        /// </summary>
        public Pin this[string name]
        {
            get
            {
                foreach (Pin p in this)
                {
                    if (p.Name == name)
                        return p;
                }
                return null;
            }
        }

        protected override void InsertItem(int index, Pin item)
        {
            item.Parent = _owner;
            base.InsertItem(index, item);
        }
    }
}
