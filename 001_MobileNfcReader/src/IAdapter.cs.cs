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
    
}
