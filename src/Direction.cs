/*
 * Bit-flag direction values; Both sets both the In and Out bits (value 3).
 */
using System;
using System.Drawing.Design;
using System.Xml.Serialization;

namespace LogicSim
{
    [Flags]
    public enum Direction
    {
        None  = 0,
        In    = 1,
        Out   = 2,
        Both  = In | Out
    }
}
