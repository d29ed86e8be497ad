/*
 * Filter choices numbered 0 to 5, with All as the zero value.
 */
namespace MobileNfcReader.Gui.ViewModels
{
    public enum EFilterOption
    {
        All = 0,
        Virgin,
        Modified,
        BatteryEmpty,
        BatteryLow,
        Assigned
    }
}
