/*
 * Automatic opening choices: disabled, after a delay, or on time (values 0 to 2).
 */
namespace MobileNfcReader.Gui.ViewModels
{
    internal enum AutomaticOpeningFunction
    {
        AutomaticOpeningDisabled = 0,
        AutomaticOpeningAfterDelay = 1,
        AutomaticOpeningOnTime = 2
    }
}
