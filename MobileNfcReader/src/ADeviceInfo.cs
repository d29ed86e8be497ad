/*
 * Holds the hardware version, firmware version, name and serial reported by a reader. On
 * construction it also tries to split the firmware text into numeric major and minor parts. Every
 * setter is private, so the values are fixed once the constructor has run.
 */
using System;

namespace MobileNfcReader
{
  public class ADeviceInfo
  {
    private string BackingFieldHardwareVersion;
    private string BackingFieldFirmwareVersion;
    private string BackingFieldDeviceName;
    private string BackingFieldDeviceSerial;
    public string HardwareVersion { get { return BackingFieldHardwareVersion; } private set { if (BackingFieldHardwareVersion == value) return; BackingFieldHardwareVersion = value; } }
    public string FirmwareVersion { get { return BackingFieldFirmwareVersion; } private set { if (BackingFieldFirmwareVersion == value) return; BackingFieldFirmwareVersion = value; } }
    public string DeviceName { get { return BackingFieldDeviceName; } private set { if (BackingFieldDeviceName == value) return; BackingFieldDeviceName = value; } }
    public string DeviceSerial { get { return BackingFieldDeviceSerial; } private set { if (BackingFieldDeviceSerial == value) return; BackingFieldDeviceSerial = value; } }

    public byte FirmwareVersionMajor { get; private set; }
    public byte FirmwareVersionMinor { get; private set; }
    public bool IsFirmwareVersionValid { get; private set; }

    public ADeviceInfo(string hardwareVersion, string firmwareVersion, string deviceName, string deviceSerial)
    {
      HardwareVersion = hardwareVersion;
      FirmwareVersion = firmwareVersion;
      DeviceName = deviceName;
      DeviceSerial = deviceSerial;
      ParseFirmwareVersion();
    }

    /// <summary>
    /// Accepts only text of the form "major.minor" where both parts parse as a byte. For example,
    /// "3.4" gives major 3 and minor 4, while null, "1.2.3" or "3.256" leave IsFirmwareVersionValid
    /// false and both numbers at zero.
    /// </summary>
    private void ParseFirmwareVersion()
    {
      // Reset first, so every early return below reports an invalid version.
      IsFirmwareVersionValid = false;
      if (FirmwareVersion == null)
        return;

      var values = FirmwareVersion.Split('.');
      if (values.Length != 2)
        return;

      byte major;
      if (!byte.TryParse(values[0], out major))
        return;

      byte minor;
      if (!byte.TryParse(values[1], out minor))
        return;

      FirmwareVersionMajor = major;
      FirmwareVersionMinor = minor;
      IsFirmwareVersionValid = true;
    }
  }
}
