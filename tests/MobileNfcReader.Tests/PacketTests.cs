using MobileNfcReader;
using Xunit;

namespace MobileNfcReader.Tests
{
  public class PacketTests
  {
    [Fact]
    public void PacketWithDataGivesHeaderDataAndXorChecksum()
    {
      var packet = new Packet(PacketCommand.WriteFile, new byte[] { 0x05, 0xA0 });

      // 0x16 ^ 0x00 ^ 0x02 ^ 0x05 ^ 0xA0
      Assert.Equal(new byte[] { 0x16, 0x00, 0x02, 0x05, 0xA0, 0xB1 }, packet.ToBytes());
      Assert.True(packet.IsValid());

      packet.Checksum ^= 0x01;
      Assert.False(packet.IsValid());
    }

    [Fact]
    public void DeviceInfoParsesFirmwareVersionAndMarksMalformedOnesInvalid()
    {
      var info = new ADeviceInfo("1.0", "1.2", "Tool", "2012345");
      Assert.True(info.IsFirmwareVersionValid);
      Assert.Equal(1, info.FirmwareVersionMajor);
      Assert.Equal(2, info.FirmwareVersionMinor);

      Assert.False(new ADeviceInfo("1.0", "1.2.3", "Tool", "2012345").IsFirmwareVersionValid);
      Assert.False(new ADeviceInfo("1.0", "1.x", "Tool", "2012345").IsFirmwareVersionValid);
      Assert.False(new ADeviceInfo("1.0", null, "Tool", "2012345").IsFirmwareVersionValid);
    }
  }
}
