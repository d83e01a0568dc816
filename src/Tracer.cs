using System;
using System.Diagnostics;

namespace LogicSim
{
    /// <summary>
    /// Writes diagnostic lines through System.Diagnostics.Trace under its name, while the
    /// switch of the same name is on in the program's config file.
    /// </summary>
    internal class Tracer
    {
        private string _name;
        private BooleanSwitch _switch;

        public Tracer(string name)
        {
            _name = name;
            _switch = new BooleanSwitch(name, "Traces " + name, "false");
        }

        /// <summary>
        /// Writes the line made from <paramref name="format"/> and <paramref name="args"/> when
        /// the switch is on.
        /// </summary>
        public void Debug(string format, params object[] args)
        {
            if (_switch.Enabled)
            {
                Trace.WriteLine(String.Format(format, args), _name);
            }
        }
    }
}
