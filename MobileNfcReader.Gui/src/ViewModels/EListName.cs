/*
 * Identifies the permissions list (0) or the locks list (1).
 */
namespace MobileNfcReader.Gui.ViewModels
{
    public enum EListName
    {
        Permissions = 0,
        Locks = 1
    }
}
