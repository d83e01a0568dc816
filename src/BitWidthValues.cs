namespace LogicSim
{
    /// <summary>
    /// The bit widths offered for an item; any other width may be typed in.
    /// </summary>
    internal class BitWidthValues : IValueListSource
    {
        public bool Exclusive
        {
            get { return false; }
        }

        public object[] Values
        {
            get { return new object[] { 1, 2, 4, 8, 16, 32, 64 }; }
        }
    }
}
