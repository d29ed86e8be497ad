/*
 * Alarm reset choices stored as bytes: Auto 0, Nmt 1, NmtOrUser 2.
 */
namespace MobileNfcReader.Gui.ViewModels
{
    internal enum AlarmResetFunction : byte
    {
        Auto = 0,
        Nmt = 1,
        NmtOrUser = 2
    }
}
