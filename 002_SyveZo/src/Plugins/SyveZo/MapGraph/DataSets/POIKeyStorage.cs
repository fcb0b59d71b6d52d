/*
 * Enumeration of six members with explicit values 0 through 5.
 */
namespace Plugins.SyveZo.MapGraph.DataSets
{
    public enum POIKeyStorage
    {
        Alchemist = 0,
        Trader = 1,
        Enchanter = 2,
        Coach = 3,
        Source = 4,
        Ultimater = 5
    }
}
