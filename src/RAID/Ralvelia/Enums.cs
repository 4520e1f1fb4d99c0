/*
 * Shared enums for day phases, special order types and kinds of exclusive UI panel.
 */
namespace RAID.Ralvelia
{
    public enum DayPhase
    {
        Morning,
        Day,
        Evening,
        Night
    }

    public enum SpecialOrderType
    {
        Research,
        Experimental
    }
    
    public enum UiExclusiveKind
    {
        Lab,
        Cradle,
        SpecialOrders,
        BasicOrders,
        Build,
        Reports
    }
}
