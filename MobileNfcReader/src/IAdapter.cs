/*
 * Defines the byte-transport contract that ComInterface builds on: a disposable link that sends
 * raw bytes, reports received and sent bytes through timestamped events, and signals changes in
 * its ready state. The two event argument classes carry those byte payloads and the ready flag.
 */
using System;
using System.Collections.Generic;

namespace MobileNfcReader
{
  /// <summary>
  /// Interface adaptéru vrstvy fyzického přenosu dat.
  /// </summary>
  public interface IAdapter : IDisposable
  {
    event EventHandler<AdapterDataEventArgs> DataReceived;
    event EventHandler<AdapterDataEventArgs> DataSent;
    event EventHandler<AdapterIsReadyChangedEventArgs> IsReadyChanged;

    bool IsDisposed { get; }

    bool IsReady { get; }

    void Send(IReadOnlyList<byte> data);

    void ClosePort(); // Uzavřít port.
  }

  public class AdapterDataEventArgs : EventArgs
  {
    public AdapterDataEventArgs(IReadOnlyList<byte> data, DateTime timestamp)
    {
      // Null data is rejected, so handlers can read Data without a check.
      if (data == null)
        throw new ArgumentNullException("data");

      Data = data;
      Timestamp = timestamp;
    }

    public IReadOnlyList<byte> Data { get; private set; }

    public DateTime Timestamp { get; private set; }
  }

  public class AdapterIsReadyChangedEventArgs : EventArgs
  {
    public AdapterIsReadyChangedEventArgs(bool isReady, DateTime timestamp)
    {
      IsReady = isReady;
      Timestamp = timestamp;
    }

    public bool IsReady { get; private set; }

    public DateTime Timestamp { get; private set; }
  }
}
