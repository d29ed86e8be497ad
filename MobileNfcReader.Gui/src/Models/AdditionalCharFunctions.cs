/*
 * Tests whether a character is an ASCII hex digit, in either letter case.
 */
namespace MobileNfcReader.Gui.Models
{
    class AdditionalCharFunctions
    {
        public static bool IsHexDigit(char c)
        {
            return ((c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F'));

        }
    }
}
