/*
 * Enumeration of two members: CampfireSmall is 0, CampfireMedium is 1.
 */
namespace Plugins.SyveZo.MapGraph.DataSets
{
    public enum POFKeyStorage
    {
        CampfireSmall = 0,
        CampfireMedium = 1
    }
}
