using System;

namespace LogicSim
{
    /// <summary>
    /// Names the IValueListSource whose values StandardValueProvider offers for the property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    internal class StandardValueListAttribute : Attribute
    {
        public StandardValueListAttribute(Type type)
        {
            Type = type;
        }

        /// <summary>
        /// A type implementing IValueListSource with a parameterless constructor.
        /// </summary>
        public Type Type { get; private set; }
    }
}
