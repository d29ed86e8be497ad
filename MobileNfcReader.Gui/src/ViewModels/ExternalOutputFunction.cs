/*
 * External output roles stored as bytes: None, Open, Alarm or LowBatt (0 to 3).
 */
namespace MobileNfcReader.Gui.ViewModels
{
    internal enum ExternalOutputFunction : byte
    {
        None = 0,
        Open = 1,
        Alarm = 2,
        LowBatt = 3,
    }
}
