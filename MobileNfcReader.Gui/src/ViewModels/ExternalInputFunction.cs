/*
 * External input roles stored as bytes: None, Open or Alarm (0 to 2).
 */
namespace MobileNfcReader.Gui.ViewModels
{
    internal enum ExternalInputFunction : byte
    {
        None = 0,
        Open = 1,
        Alarm = 2
    }
}
