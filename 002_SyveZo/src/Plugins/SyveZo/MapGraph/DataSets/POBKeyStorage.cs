/*
 * Declares an enumeration whose only member, Bear, has value 0.
 */
namespace Plugins.SyveZo.MapGraph.DataSets
{
    public enum POBKeyStorage
    {
        Bear = 0
    }
}
