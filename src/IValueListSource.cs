/*
 * Internal contract exposing a Values array plus an Exclusive flag.
 */
namespace LogicSim
{
    internal interface IValueListSource
    {
        bool Exclusive { get; }
        object[] Values { get; }
    }
}
