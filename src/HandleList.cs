using System;
using System.Collections.ObjectModel;

namespace LogicSim
{
    /// <summary>
    /// The handles of an item. Raises ItemChanged when one of them moves; adding a handle does
    /// not raise it.
    /// </summary>
    public class HandleList : Collection<Handle>
    {
        /// <summary>
        /// Occurs when one of the handles in the list is moved.
        /// </summary>
        public event EventHandler ItemChanged;

        protected override void InsertItem(int index, Handle item)
        {
            base.InsertItem(index, item);
            item.LocationChanged += new EventHandler(Handle_LocationChanged);
        }

        private void Handle_LocationChanged(object sender, EventArgs e)
        {
            EventHandler h = ItemChanged;
            if (h != null)
            {
                h(sender, e);
            }
        }
    }
}
