namespace MobileNfcReader.Gui.ViewModels
{
    internal enum LowBatteryFunction
    {
        /// <summary>
        /// No protection when battery is empty.
        /// </summary>
        NoProtection = 0x00,


        /// <summary>
        /// No protection with signal when battery is empty.
        /// </summary>
        NoProtectionWithSignal = 0x01,


        /// <summary>
        /// The lock can be opened 3 times after the battery is empty 
        /// </summary>
        HalfProtection = 0x02,


        /// <summary>
        /// The lock can be opened once after the battery is empty
        /// </summary>
        FullProtection = 0x03
    }


}
