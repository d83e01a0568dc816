namespace LogicSim
{
    using System;

    /// <summary>
    /// Attribute carrying one string; with no AttributeUsage applied, any target may take it.
    /// </summary>
    internal class EnumDisplayNameAttribute : Attribute
    {
        #region Constructors

        public EnumDisplayNameAttribute(string value)
        {
            Value = value;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The public setter also lets attribute syntax assign it by name.
        /// </summary>
        public string Value { get; set; }

        #endregion
    }
}
