/*
 * Speaks a request/response packet protocol with one reader over a serial port. Incoming bytes
 * arrive on the adapter's thread in OnAdapterDataReceived, are collected in RxBuffer, cut into
 * checksummed packets by ReceiveNext and queued in ReceivedPackets. Each command takes Lock, drops
 * leftover bytes and packets, sends one packet and blocks on the queue for the reply with a
 * timeout, so only one exchange runs at a time. Replies that span several packets, such as lock
 * UIDs and logs, are read from the queue one by one until an Acknowledge or an empty packet ends
 * them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace MobileNfcReader
{
  public sealed class ComInterface : IDisposable
  {
    private const int ChecksumSize = 1;
    private const int HeaderSize = 3;
    private const int MaximumPacketSize = 1024;
    /// <summary>
    /// Largest payload per frame: with the 3-byte header and 1 checksum byte, a frame holds at most
    /// 1024 bytes.
    /// </summary>
    private const int MaximumDataSize = 1020;
    /// <summary>
    /// WriteFile payload limit: one handle byte, four offset bytes and 1015 data bytes fill exactly
    /// MaximumDataSize.
    /// </summary>
    private const int MaximumWriteFileLength = 1015;
    private const int MinimumPacketSize = 4;
    private readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(5);
    private readonly object Lock = new object();
    /// <summary>
    /// Filled by the adapter thread and drained by the command methods; TryTake with a timeout lets
    /// a command wait for its reply.
    /// </summary>
    private readonly BlockingCollection<Packet> ReceivedPackets = new BlockingCollection<Packet>();
    /// <summary>
    /// Raw bytes not yet forming a whole packet, guarded by locking on the list itself.
    /// </summary>
    private readonly List<byte> RxBuffer;
    private IAdapter Adapter;

    /// <summary>
    /// Splits data into chunks of partitionSize with a shorter final chunk; for example, 2500 bytes
    /// at 1019 give 1019, 1019 and 462, and empty data yields nothing. Full chunks reuse one array
    /// that is overwritten on each step, so each chunk must be consumed before the next is
    /// requested.
    /// </summary>
    private static IEnumerable<byte[]> GetPartitions(IReadOnlyList<byte> data, int partitionSize)
    {
      if (data == null)
        throw new ArgumentNullException("data");
      if (partitionSize < 1)
        throw new ArgumentOutOfRangeException("partitionSize", partitionSize, "Partition size must be positive.");

      // Byte arrays take the Array.Copy path; other lists are copied element by element.
      var byteArrayData = data as byte[];
      if (byteArrayData != null)
      {
        var fullPartitions = data.Count / partitionSize; // can be 0
        if (fullPartitions > 0)
        {
          var partition = new byte[partitionSize];
          for (var i = 0; i < fullPartitions; i++)
          {
            Array.Copy(byteArrayData, i * partitionSize, partition, 0, partitionSize);
            yield return partition;
          }
        }

        var lastPartitionOffset = fullPartitions * partitionSize;
        if (lastPartitionOffset < data.Count)
        {
          var lastPartitionSize = data.Count - lastPartitionOffset;
          var lastPartition = new byte[lastPartitionSize];
          Array.Copy(byteArrayData, lastPartitionOffset, lastPartition, 0, lastPartitionSize);
          yield return lastPartition;
        }
      }
      else
      {
        var fullPartitions = data.Count / partitionSize; // can be 0
        if (fullPartitions > 0)
        {
          var partition = new byte[partitionSize];
          for (var i = 0; i < fullPartitions; i++)
          {
            var sourceOffset = i * partitionSize;
            for (var offset = 0; offset < partitionSize; offset++)
            {
              partition[offset] = data[sourceOffset + offset];
            }

            yield return partition;
          }
        }

        var lastPartitionOffset = fullPartitions * partitionSize;
        if (lastPartitionOffset < data.Count)
        {
          var lastPartitionSize = data.Count - lastPartitionOffset;
          var lastPartition = new byte[lastPartitionSize];
          for (var offset = 0; offset < lastPartitionSize; offset++)
          {
            lastPartition[offset] = data[lastPartitionOffset + offset];
          }

          yield return lastPartition;
        }
      }
    }

    public ComInterface(string portName)
    {
      try
      {
        RxBuffer = new List<byte>();
        // 115200 baud, 8 data bits, no parity, one stop bit; the half second sets the adapter's
        // chunk size and its reconnect interval.
        Adapter = new SerialPortAdapter(portName, 115200, 8, Parity.None, StopBits.One, TimeSpan.FromSeconds(0.5));
        // Subscribing connects the adapter's receive thread to the packet parser.
        Adapter.DataReceived += OnAdapterDataReceived;
        Name = portName;
      }
      catch
      {
        // Dispose tolerates a null Adapter, so a failure at any step releases whatever was already
        // created.
        Dispose();
        throw;
      }
    }

    public string Name { get; private set; }

    public ADeviceInfo DeviceInfo { get; private set; }

    /// <summary>
    /// Runs all three queries even when an earlier one fails and stores whatever was read in
    /// DeviceInfo, with null for failed parts. Returns false if any query failed.
    /// </summary>
    public bool RetrieveDeviceInfo()
    {
      var success = true;

      string hardwareVersion = null;
      string firmwareVersion = null;
      if (!GetVersions(out hardwareVersion, out firmwareVersion))
        success = false;

      string deviceName = null;
      if (!GetDeviceName(out deviceName))
        success = false;

      string deviceSerial = null;
      if (!GetDeviceSerial(out deviceSerial))
        success = false;

      DeviceInfo = new ADeviceInfo(hardwareVersion, firmwareVersion, deviceName, deviceSerial);
      return success;
    }

    /// <summary>
    /// Drops buffered bytes and queued packets so the next TryTake sees only the reply to the
    /// request about to be sent.
    /// </summary>
    private void ClearReceivedPackets()
    {
      lock (RxBuffer)
      {
        RxBuffer.Clear();
      }

      Packet packet;
      while (ReceivedPackets.TryTake(out packet));
    }

    /// <summary>
    /// Pattern shared by the simple commands: send, wait up to DefaultTimeout, and succeed only on
    /// Acknowledge. A NotAcknowledge, any other command or a timeout all give false.
    /// </summary>
    public bool CloseFile(byte handle)
    {
      lock (Lock)
      {
        ClearReceivedPackets();

        if (!Adapter.IsReady)
          return false;

        Send(new Packet(PacketCommand.CloseFile, new byte[] { handle }));

        Packet response;
        if (!ReceivedPackets.TryTake(out response, DefaultTimeout))
          return false;

        if (response.Command != PacketCommand.Acknowledge)
          return false;

        return true;
      }
    }

    public bool CreateDirectory(string path)
    {
      lock (Lock)
      {
        ClearReceivedPackets();

        if (!Adapter.IsReady)
          return false;

        // Paths are sent as UTF-8 with a trailing zero byte.
        Send(new Packet(PacketCommand.CreateDirectory, Encoding.UTF8.GetBytes(path + "\0")));

        Packet response;
        if (!ReceivedPackets.TryTake(out response, DefaultTimeout))
          return false;

        if (response.Command != PacketCommand.Acknowledge)
          return false;

        return true;
      }
    }

    public bool DeleteDirectory(string path)
    {
      lock (Lock)
      {
        ClearReceivedPackets();

        if (!Adapter.IsReady)
          return false;

        Send(new Packet(PacketCommand.DeleteDirectory, Encoding.UTF8.GetBytes(path + "\0")));

        Packet response;
        if (!ReceivedPackets.TryTake(out response, DefaultTimeout))
          return false;

        if (response.Command != PacketCommand.Acknowledge)
          return false;

        return true;
      }
    }

    /// <summary>
    /// Tri-state result: null when the adapter isn't ready or no reply came, false when the reader
    /// answered with anything but Acknowledge, and true on Acknowledge.
    /// </summary>
    public bool? DeleteFile(string path)
    {
      lock (Lock)
      {
        ClearReceivedPackets();

        if (!Adapter.IsReady)
          return null;

        Send(new Packet(PacketCommand.DeleteFile, Encoding.UTF8.GetBytes(path + "\0")));

        Packet response;
        if (!ReceivedPackets.TryTake(out response, DefaultTimeout))
          return null;

        if (response.Command != PacketCommand.Acknowledge)
          return false;

        return true;
      }
    }

    /// <summary>
    /// Collects LockUid replies until an Acknowledge arrives. Each UID is its UTF-8 text with dots
    /// removed, so "12.34.56" becomes "123456". Any other command or a timeout gives null.
    /// </summary>
    public string[] GetLockUids()
    {
      lock (Lock)
      {
        ClearReceivedPackets();

        if (!Adapter.IsReady)
          return null;

        Send(new Packet(PacketCommand.GetLockUids));

        var uids = new List<string>();

        Packet response;

        do
        {
          if (!ReceivedPackets.TryTake(out response, DefaultTimeout))
            return null;

          switch (response.Command)
          {
            case PacketCommand.Acknowledge:
              {
                return uids.ToArray();
              }

            case PacketCommand.LockUid:
              {
                var uid = Encoding.UTF8.GetString(response.Data as byte[] ?? response.Data.ToArray()).Replace(".", string.Empty);
                uids.Add(uid);
                break;
              }

            default:
              {
                return null;
              }
          }
        }

        while (response.DataLength > 0);

        return null;
      }
    }

    public IReadOnlyDictionary<string, byte[]> GetLogs(string uid, bool deleteLogs)
    {
      return GetLogs(uid, deleteLogs, null);
    }

    /// <summary>
    /// Asks for the logs under a folder built from uid: the first seven characters, a dot, then the
    /// rest, so "ABCDEFGHIJ" gives "/ABCDEFG.HIJ". A uid shorter than seven characters makes
    /// Substring throw.
    /// </summary>
    public IReadOnlyDictionary<string, byte[]> GetLogs(string uid, bool deleteLogs, Action<string> callback)
    {
      lock (Lock)
      {
        ClearReceivedPackets();

        if (!Adapter.IsReady)
          return null;

        var path = "/" + uid.Substring(0, 7) + "." + uid.Substring(7);
        Send(new Packet(PacketCommand.GetLogs, Encoding.UTF8.GetBytes(path + "\0")));

        var fileData = new List<byte>();
        var files = new Dictionary<string, byte[]>();

        var currentFile = string.Empty;
        Packet response;
        var acknowledgeReceived = false;

        do
        {
          if (!ReceivedPackets.TryTake(out response, DefaultTimeout))
            return null;

          // The reply is a run of FileName packets, each followed by the FileData packets of that
          // file, and ends with Acknowledge.
          switch (response.Command)
          {
            case PacketCommand.FileData:
              {
                fileData.AddRange(response.Data);
                break;
              }

            case PacketCommand.Acknowledge:
              {
                // Stores the file whose data is still pending; files with no data bytes are left
                // out of the result.
                if (fileData.Count > 0 && !string.IsNullOrEmpty(currentFile))
                  files[currentFile] = fileData.ToArray();

                acknowledgeReceived = true;
                break;
              }

            case PacketCommand.FileName:
              {
                // A new name ends the previous file, so its collected data is stored before the
                // buffer is cleared.
                if (fileData.Count > 0 && !string.IsNullOrEmpty(currentFile))
                  files[currentFile] = fileData.ToArray();

                currentFile = Encoding.UTF8.GetString(response.Data as byte[] ?? response.Data.ToArray());

                fileData.Clear();

                // Lets the caller report progress for each file name as it arrives.
                if (callback != null)
                  callback(currentFile);

                break;
              }

            default:
              {
                return null;
              }
          }
        }

        while (!acknowledgeReceived && response.DataLength > 0);

        // Reached without an Acknowledge when a FileData or FileName packet with no data stopped
        // the loop; the result is then null.
        if (!acknowledgeReceived)
          return null;

        // Each stored file is deleted in the same folder. Lock is re-entrant, so DeleteFile can
        // run inside this lock; its results are not checked.
        if (deleteLogs)
        {
          foreach (var kvp in files)
          {
            DeleteFile(path + "/" + kvp.Key);
          }
        }

        return files;
      }
    }

    /// <summary>
    /// Unlike the other commands, it skips the IsReady check. SerialPortAdapter.Send opens the port
    /// itself, so this works right after construction, before the adapter thread has connected. It
    /// waits only 1000 ms.
    /// </summary>
    public bool KeepAlive()
    {
      lock (Lock)
      {
        ClearReceivedPackets();

        Send(new Packet(PacketCommand.KeepAlive));

        Packet response;
        if (!ReceivedPackets.TryTake(out response, 1000))
          return false;

        if (response.Command != PacketCommand.Acknowledge)
          return false;

        return true;
      }
    }

    /// <summary>
    /// Runs on the adapter's thread: it appends the new bytes and queues every complete packet now
    /// available. Any partial packet stays in RxBuffer for the next call.
    /// </summary>
    private void OnAdapterDataReceived(object sender, AdapterDataEventArgs e)
    {
      lock (RxBuffer)
      {
        RxBuffer.AddRange(e.Data);
        for (var packet = ReceiveNext(); packet != null; packet = ReceiveNext())
        {
          ReceivedPackets.Add(packet);
        }
      }
    }

    /// <summary>
    /// Returns the handle byte from a FileHandle reply of exactly one byte. On every failure it
    /// returns 0, and status tells which step failed.
    /// </summary>
    public byte OpenFile(string path, out OpenFileStatus status)
    {
      status = OpenFileStatus.Success;
      lock (Lock)
      {
        ClearReceivedPackets();

        if (!Adapter.IsReady)
        {
          status = OpenFileStatus.AdapterIsNotReady;
          return 0;
        }

        Send(new Packet(PacketCommand.OpenFile, Encoding.UTF8.GetBytes(path + "\0")));

        Packet response;
        if (!ReceivedPackets.TryTake(out response, DefaultTimeout))
        {
          status = OpenFileStatus.Timeout;
          return 0;
        }

        if (response.Command != PacketCommand.FileHandle || response.DataLength != 1)
        {
          status = OpenFileStatus.InvalidAnswer;
          return 0;
        }

        return response.Data[0];
      }
    }

    public IReadOnlyList<byte> ReadFile(byte handle, int offset, int length)
    {
      lock (Lock)
      {
        ClearReceivedPackets();

        if (!Adapter.IsReady)
          return null;

        // Request layout: handle, offset as four big-endian bytes, length as two big-endian bytes.
        // For example, offset 70000 (0x00011170) and length 1020 (0x03FC) give handle, 00 01 11
        // 70, 03 FC.
        Send(new Packet(PacketCommand.ReadFile, new[] { handle, (byte)(offset >> 24), (byte)(offset >> 16), (byte)(offset >> 8), (byte)offset, (byte)(length >> 8), (byte)length }));

        Packet response;
        if (!ReceivedPackets.TryTake(out response, DefaultTimeout))
          return null;

        if (response.Command == PacketCommand.NotAcknowledge)
          return null;

        if (response.Command != PacketCommand.FileData)
          return null;

        return response.Data;
      }
    }

    /// <summary>
    /// Reads from offset to the end with repeated 1020-byte requests and stops at the first shorter
    /// reply, so 2500 bytes come as 1020, 1020 and 460. Any failed request makes the whole result
    /// null.
    /// </summary>
    public IReadOnlyList<byte> ReadFile(byte handle, int offset)
    {
      IEnumerable<byte> data = Enumerable.Empty<byte>();

      bool finished = false;
      do
      {
        var current = ReadFile(handle, offset, MaximumDataSize);
        if (current == null)
          return null;

        // Concat is lazy; ToArray at the end copies all chunks once.
        data = data.Concat(current);

        if (current.Count < MaximumDataSize)
          finished = true;

        if (!finished)
          offset += MaximumDataSize;
      }
      while (!finished);
      return data.ToArray();
    }

    /// <summary>
    /// Must be called with RxBuffer locked, as OnAdapterDataReceived does. Returns the next packet
    /// with a valid checksum, or null when fewer bytes than a whole packet are buffered.
    /// </summary>
    public Packet ReceiveNext()
    {
      while (RxBuffer.Count >= MinimumPacketSize)
      {
        var command = (PacketCommand)RxBuffer[0];
        // Byte 0 is the command; bytes 1 and 2 are the data length, high byte first.
        var dataLength = (RxBuffer[1] << 8) | RxBuffer[2];

        // The packet is not complete yet; its bytes stay buffered until more arrive.
        if (RxBuffer.Count < HeaderSize + dataLength + ChecksumSize)
          return null;

        var packet = new Packet(command, RxBuffer.Skip(HeaderSize).Take(dataLength));
        var receivedChecksum = RxBuffer[HeaderSize + dataLength + ChecksumSize - 1];

        // On a bad checksum only the first byte is dropped and parsing restarts at the next byte,
        // so framing can be found again after corrupt input.
        if (packet.Checksum != receivedChecksum)
        {
          RxBuffer.RemoveAt(0);
          continue;
        }

        // For example, an empty Acknowledge, 01 00 00 01, removes four bytes.
        RxBuffer.RemoveRange(0, HeaderSize + packet.DataLength + ChecksumSize);
        return packet;
      }

      return null;
    }

    private void Send(Packet packet)
    {
      Adapter.Send(packet.ToBytes());
    }

    /// <summary>
    /// Sends seconds, minutes, hours, day, day of week (Sunday is 0 in DayOfWeek), month and year.
    /// </summary>
    public bool SetDateTime(DateTime value)
    {
      lock (Lock)
      {
        ClearReceivedPackets();

        if (!Adapter.IsReady)
          return false;

        var data = new byte[]
        {
          (byte)value.Second,
          (byte)value.Minute,
          (byte)value.Hour,
          (byte)value.Day,
          (byte)value.DayOfWeek,
          (byte)value.Month,
          (byte)(value.Year - 2000), // year should only be a 2 digit number (not a 4 digit)
        };

        Send(new Packet(PacketCommand.SetDateTime, data));

        Packet response;
        if (!ReceivedPackets.TryTake(out response, DefaultTimeout))
          return false;

        if (response.Command != PacketCommand.Acknowledge)
          return false;

        return true;
      }
    }

    /// <summary>
    /// Sends data as FileData packets of the handle byte plus up to 1019 data bytes, so each
    /// payload stays within MaximumDataSize. Each chunk must be acknowledged before the next is
    /// sent, and cancellation is checked before every chunk.
    /// </summary>
    public bool Write(byte handle, IReadOnlyList<byte> data, CancellationToken cancellationToken)
    {
      lock (Lock)
      {
        var partitions = GetPartitions(data, MaximumDataSize - 1);
        foreach (var partition in partitions)
        {
          cancellationToken.ThrowIfCancellationRequested();

          ClearReceivedPackets();

          if (!Adapter.IsReady)
            return false;

          // The Packet constructor copies the concatenation at once, before GetPartitions refills
          // the shared chunk array.
          Send(new Packet(PacketCommand.FileData, new byte[] { handle }.Concat(partition)));

          Packet response;
          if (!ReceivedPackets.TryTake(out response, DefaultTimeout))
            return false;

          if (response.Command != PacketCommand.Acknowledge)
            return false;
        }

        return true;
      }
    }

    /// <summary>
    /// Writes data at offset in WriteFile requests of up to 1015 bytes, each placed at offset +
    /// sent, and reports percent done after each one. For example, 2030 bytes give two requests
    /// with progress of about 50, then 100. Returns false at the first failed request; empty data
    /// sends nothing and returns true.
    /// </summary>
    public bool WriteBigFile(byte handle, int offset, IReadOnlyList<byte> data, CancellationToken? cancellationToken, Action<decimal> progressCallback)
    {
      var sent = 0;
      if(cancellationToken != null)
        cancellationToken.Value.ThrowIfCancellationRequested();

      while (sent < data.Count)
      {
        var packetData = data.Skip(sent).Take(MaximumWriteFileLength).ToArray();
        if (!WriteFile(handle, offset + sent, packetData))
          return false;

        sent += packetData.Length;

        if (progressCallback != null)
          progressCallback(100 / (decimal) data.Count * sent);

        if (cancellationToken != null)
          cancellationToken.Value.ThrowIfCancellationRequested();
      }
      return true;
    }

    public bool WriteFile(byte handle, int offset, IReadOnlyList<byte> data)
    {
      // This limit keeps the handle, the four offset bytes and the data within MaximumDataSize.
      if (data.Count > MaximumWriteFileLength)
        throw new ArgumentOutOfRangeException("data.Count");

      lock (Lock)
      {
        ClearReceivedPackets();

        if (!Adapter.IsReady)
          return false;

        Send(new Packet(PacketCommand.WriteFile, new[] { handle, (byte)(offset >> 24), (byte)(offset >> 16), (byte)(offset >> 8), (byte)offset }.Concat(data)));

        Packet response;
        if (!ReceivedPackets.TryTake(out response, DefaultTimeout))
          return false;

        if (response.Command != PacketCommand.Acknowledge)
          return false;

        return true;
      }
    }

    /// <summary>
    /// The caller sets the reply timeout instead of DefaultTimeout.
    /// </summary>
    public bool FormatSdCard(TimeSpan timeout)
    {
      lock (Lock)
      {
        ClearReceivedPackets();

        if (!Adapter.IsReady)
          return false;

        Send(new Packet(PacketCommand.FormatSdCard));

        Packet response;
        if (!ReceivedPackets.TryTake(out response, timeout))
          return false;

        if (response.Command != PacketCommand.Acknowledge)
          return false;

        return true;
      }
    }

    /// <summary>
    /// The reply must echo the GetNfcUid command and carry exactly four data bytes.
    /// </summary>
    public IReadOnlyList<byte> GetNfcUid()
    {
      lock (Lock)
      {
        ClearReceivedPackets();

        if (!Adapter.IsReady)
          return null;

        Send(new Packet(PacketCommand.GetNfcUid));

        Packet response;
        if (!ReceivedPackets.TryTake(out response, DefaultTimeout))
          return null;

        if (response.Command != PacketCommand.GetNfcUid)
          return null;

        if (response.DataLength != 4)
          return null;

        return response.Data;
      }
    }

    /// <summary>
    /// Builds the serial from the NFC UID bytes: "20", then the two nibbles of byte 3 and the two
    /// nibbles of byte 2, each in decimal, then byte 1 as three digits. For example, bytes 3, 2 and
    /// 1 = 0x12, 0x34 and 5 give "201234005". A nibble above 9 adds two digits, so 0xA gives "10".
    /// Byte 0 is not used.
    /// </summary>
    public bool GetDeviceSerial(out string deviceSerial)
    {
      deviceSerial = null;

      var uid = GetNfcUid();
      if (uid == null || uid.Count != 4)
        return false;

      var sb = new StringBuilder();
      sb.Append("20");
      sb.Append(uid[3] >> 4);
      sb.Append(uid[3] & 0x0F);
      sb.Append(uid[2] >> 4);
      sb.Append(uid[2] & 0x0F);
      sb.Append(uid[1].ToString("000"));

      deviceSerial = sb.ToString();
      return true;
    }

    public bool GetDeviceName(out string deviceName)
    {
      deviceName = null;

      lock (Lock)
      {
        ClearReceivedPackets();

        if (!Adapter.IsReady)
          return false;

        Send(new Packet(PacketCommand.GetDeviceName));

        Packet response;
        if (!ReceivedPackets.TryTake(out response, DefaultTimeout))
          return false;

        if (response.Command != PacketCommand.GetDeviceName)
          return false;

        // Trailing zero bytes are trimmed from the name.
        deviceName = Encoding.UTF8.GetString(response.Data as byte[]).TrimEnd('\0');
        return true;
      }
    }

    /// <summary>
    /// The four data bytes become decimal "major.minor" texts, so 1, 2, 3, 4 give hardware "1.2"
    /// and firmware "3.4", which ADeviceInfo can parse back.
    /// </summary>
    public bool GetVersions(out string hardwareVersion, out string firmwareVersion)
    {
      hardwareVersion = null;
      firmwareVersion = null;

      lock (Lock)
      {
        ClearReceivedPackets();

        if (!Adapter.IsReady)
          return false;

        Send(new Packet(PacketCommand.GetVersions));

        Packet response;
        if (!ReceivedPackets.TryTake(out response, DefaultTimeout))
          return false;

        if (response.Command != PacketCommand.GetVersions)
          return false;

        if (response.DataLength != 4)
          return false;

        hardwareVersion = response.Data[0] + "." + response.Data[1];
        firmwareVersion = response.Data[2] + "." + response.Data[3];
        return true;
      }
    }

    /// <summary>
    /// Closes the port but keeps the adapter and its thread.
    /// </summary>
    public void ClosePort()
    {
      Adapter.ClosePort();
    }

    /// <summary>
    /// Disposes the adapter once; later calls do nothing. Commands dereference Adapter, so they
    /// can't be used after this.
    /// </summary>
    public void Dispose()
    {
      if (Adapter != null)
      {
        Adapter.Dispose();
        Adapter = null;
      }
    }

    public enum OpenFileStatus
    {
      Success = 0,
      AdapterIsNotReady,
      Timeout,
      InvalidAnswer
    }
  }
}
