/*
 * Delegate signature for handlers that receive a sender and KeyEventArgsEx arguments.
 */
using System.Windows.Forms;

namespace LogicSim
{
    public delegate void KeyEventEx(object sender, KeyEventArgsEx args);
}
