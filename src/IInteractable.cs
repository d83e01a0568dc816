/*
 * Callbacks for mouse click, down and up, each receiving the pressed mouse buttons and modifier
 * keys.
 */
using System.Windows.Forms;

namespace LogicSim
{
    public interface IInteractable
    {
        void OnClick(MouseButtons buttons, Keys modifierKeys);
        void OnMouseDown(MouseButtons buttons, Keys modifierKeys);
        void OnMouseUp(MouseButtons buttons, Keys modifierKeys);
    }
}
