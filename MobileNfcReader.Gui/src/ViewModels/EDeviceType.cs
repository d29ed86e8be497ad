/*
 * Device types are numbered from 1, so 0 matches no member; UNKNOWN equals 3.
 */
namespace MobileNfcReader.Gui.ViewModels
{
	public enum EDeviceType
	{
	    LEGIC_V01=1,
	    LEGIC_V02,
	    UNKNOWN
	}
}
