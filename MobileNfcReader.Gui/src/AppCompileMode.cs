/*
 * Build variant selector; CSV import and export treat Freelocker specially.
 */
namespace MobileNfcReader.Gui
{
    public enum AppCompileMode
    {
        Normal = 0,
        Freelocker = 1,
        Zallevia = 2,
        Ixdabex = 3
    }
}
