/*
 * Represents one protocol frame: a command byte, a payload of up to 65535 bytes and an XOR
 * checksum. ToBytes serializes it as command, two-byte big-endian length, payload, checksum. The
 * first two constructors compute the checksum; the third takes a received one, which IsValid can
 * then check.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MobileNfcReader
{
  public class Packet
  {
    public Packet(PacketCommand command)
    {
      Command = command;
      Data = new byte[0];
      Checksum = CalculateChecksum();
    }

    public Packet(PacketCommand command, IEnumerable<byte> data)
    {
      if (data == null)
        throw new ArgumentNullException("data");

      Command = command;
      Data = data.ToArray();
      Checksum = CalculateChecksum();
    }

    public Packet(PacketCommand command, IEnumerable<byte> data, byte checksum)
    {
      if (data == null)
        throw new ArgumentNullException("data");

      Command = command;
      Data = data.ToArray();
      Checksum = checksum;
    }

    private PacketCommand BackingFieldCommand;
    /// <summary>
    /// The enum is int-based, so values outside 0–255 are rejected to fit the single command byte.
    /// </summary>
    public PacketCommand Command { get { return BackingFieldCommand; } set { if ((int)value < 0 || (int)value > 255) throw new ArgumentOutOfRangeException("value", value, "Packet command must be in range 0 to 255."); BackingFieldCommand = value; } }
    public byte Checksum { get; set; }
    public int DataLength { get { return Data.Count; } }
    private IReadOnlyList<byte> BackingFieldData;
    public IReadOnlyList<byte> Data { get { return BackingFieldData; } set { if (value == null) throw new ArgumentNullException("value"); if (value.Count < 0 || value.Count > 65535) throw new ArgumentException("Packet data must be in range 0 to 65535.", "value"); BackingFieldData = value; } }

    /// <summary>
    /// XORs the command, both length bytes and every payload byte. For example, KeepAlive 0x03 with
    /// no data gives 0x03, and command 0x11 with data 41 00 gives 0x11 ^ 0x00 ^ 0x02 ^ 0x41 ^ 0x00
    /// = 0x52.
    /// </summary>
    public byte CalculateChecksum()
    {
      var xor = (byte)Command;
      xor ^= (byte)((DataLength >> 8) & 0xFF);
      xor ^= (byte)(DataLength & 0xFF);

      foreach (var b in Data)
      {
        xor ^= b;
      }

      return xor;
    }

    public bool IsValid()
    {
      return Checksum == CalculateChecksum();
    }

    public IReadOnlyList<byte> ToBytes()
    {
      // Three header bytes, the payload, then one checksum byte.
      var data = new byte[3 + DataLength + 1];
      data[0] = (byte)Command;
      data[1] = (byte)(DataLength >> 8);
      data[2] = (byte)DataLength;
      for (var i = 0; i < DataLength; i++)
      {
        data[3 + i] = Data[i];
      }
      data[data.Length - 1] = Checksum;

      return data;
    }

    public override string ToString()
    {
      // Log line with the current time in 12-hour format, the command name padded to 19 characters
      // and the frame in hex.
      return DateTime.Now.ToString("hh:mm:ss fff ") + Command.ToString().PadRight(19) + string.Join(" ", ToBytes().Select(b => b.ToString("X2")));
    }
  }
}
