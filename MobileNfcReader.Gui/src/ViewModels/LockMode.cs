/*
 * Lock modes numbered 0 to 2; Default is an alias for Demo, so both share the value 2.
 */
namespace MobileNfcReader.Gui.ViewModels
{
    internal enum LockMode
    {
        DataMobile = 0,
        Freelocker = 1,
        Demo = 2,
        Default = Demo
    }
}
