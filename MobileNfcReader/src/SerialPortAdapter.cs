/*
 * Implements IAdapter on a System.IO.Ports serial port. A background thread opens the port,
 * retrying every ResponseTime while it can't, then sleeps on ExecuteSignal until a port event
 * wakes it. It then reads all waiting bytes and raises DataReceived on that thread. Send splits
 * outgoing data into chunks of about one ResponseTime of line time and writes them, opening the
 * port itself if needed. Lock keeps reads, writes and closing apart, and any port error closes the
 * port and wakes the thread to reconnect.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.IO;
using System.Text;
using System.Linq;

namespace MobileNfcReader
{
    /// <summary>
    /// Adaptér vrstvy fyzického přenosu, který komunikuje přes sériový port.
    /// </summary>
    public sealed class SerialPortAdapter : IAdapter
    {
        #region Constructors

        public SerialPortAdapter(
            string portName,
            int baudRate,
            int dataBits,
            Parity parity,
            StopBits stopBits,
            TimeSpan responseTime
        )
        {
            IsDisposed = false;
            CancellationTokenSource = new CancellationTokenSource();
            // The background thread and the port event handler poll this token; Dispose cancels
            // it.
            CancellationToken = CancellationTokenSource.Token;
            try
            {
                ResponseTime = responseTime;
                IsReady = false;
                // Auto-reset: each Set releases one wait of the background thread, and several
                // Sets before it waits count as one.
                ExecuteSignal = new AutoResetEvent(false);
                SerialPort = new SerialPort();
                // Data, error and pin events only wake the background thread; the reading itself
                // happens there, not in the event handler.
                SerialPort.DataReceived += OnSerialPortEvent;
                SerialPort.ErrorReceived += OnSerialPortEvent;
                SerialPort.PinChanged += OnSerialPortEvent;
                SerialPort.PortName = portName;
                SerialPort.BaudRate = baudRate;
                SerialPort.DataBits = dataBits;
                SerialPort.Parity = parity;
                SerialPort.StopBits = stopBits;
                // Worked numbers for 115200 baud 8N1: a 10-bit frame gives 11520 frames per
                // second, and a 0.5 s response time gives PartitionSize = 5760 bytes.
                double frameSize = GetFrameSize(SerialPort.DataBits, SerialPort.Parity, SerialPort.StopBits);
                double frameRate = SerialPort.BaudRate / frameSize;
                PartitionSize = (int)Math.Round(ResponseTime.TotalSeconds * frameRate);
                if (PartitionSize <= 0)
                    PartitionSize = 1;
                // Each buffer holds eight chunks, 46080 bytes in the example above.
                SerialPort.WriteBufferSize = 8 * PartitionSize;
                // 1.5 times the time to send one chunk, in milliseconds: 1500 × 5760 / 11520 = 750
                // ms. A result of 0 becomes 10 ms.
                int writeTimeout = (int)Math.Round(1500d * PartitionSize / frameRate);
                if (writeTimeout <= 0)
                    writeTimeout = 10;
                SerialPort.WriteTimeout = writeTimeout;
                SerialPort.ReadBufferSize = 8 * PartitionSize;
                // Reads never wait, since the thread asks only for the BytesToRead bytes already
                // waiting.
                SerialPort.ReadTimeout = 0;

                SerialPort.Handshake = Handshake.None;
                SerialPort.RtsEnable = true;
                SerialPort.DtrEnable = true;
                SerialPort.Encoding = Encoding.UTF8;
                SerialPort.NewLine = Environment.NewLine;
                SerialPort.ParityReplace = 0;
                SerialPort.DiscardNull = false;
                // An event can be raised for every received byte, so the thread wakes as soon as
                // data arrives.
                SerialPort.ReceivedBytesThreshold = 1;
                BackgroundThread = new Thread(BackgroundThreadEntryPoint)
                {
                    IsBackground = true,
                    Name = GetType().FullName + ".BackgroundThread",
                    Priority = ThreadPriority.AboveNormal
                };
                // Signalled in advance so the thread's first pass tries to open the port at once.
                ExecuteSignal.Set();
                BackgroundThread.Start();
            }
            catch
            {
                // Dispose copes with fields not yet set: it checks each for null and skips joining
                // an unstarted thread.
                Dispose();
                throw;
            }
        }

        #endregion
        #region Properties

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Je v adaptéru navázáno spojení?
        /// </summary>
        public bool IsReady
        {
            // Reports false after disposal regardless of the last connection state.
            get { return BackingFieldIsReady && !IsDisposed; }
            private set
            {
                // IsReadyChanged fires only on a real change.
                if (BackingFieldIsReady == value)
                    return;
                BackingFieldIsReady = value;
                OnIsReadyChanged(value);
            }
        } 

        #endregion
        #region Private Static Methods

        /// <summary>
        /// Spočítat celkovou velikost UART rámce včetně start-, paritního a stop bitu.
        /// </summary>
        /// <param name="dataBits">Počet datových bitů v jednom UART rámci.</param>
        /// <param name="parity">Paritní bit.</param>
        /// <param name="stopBits">Stop bit/-y.</param>
        /// <returns>Celková délka jednoho UART rámce se všemi jeho bity včetně start-, paritního a stop bitu.</returns>
        private static double GetFrameSize(int dataBits, Parity parity, StopBits stopBits)
        {
            // 1×start + N×data
            double frameSize = 1 + dataBits;
            // 1×parity
            if (parity != Parity.None)
                ++frameSize;
            // 1×stop | 1,5×stop | 2×stop
            switch (stopBits)
            {
                case StopBits.One:
                    ++frameSize;
                    break;
                case StopBits.OnePointFive:
                    frameSize += 1.5;
                    break;
                case StopBits.Two:
                    frameSize += 2;
                    break;
            }
            // For example, 8 data bits, no parity and one stop bit give 10.
            return frameSize;
        }

        /// <summary>
        /// Splits data the same way as ComInterface.GetPartitions, but each chunk gets a new array,
        /// so a chunk stays valid after the next is produced. For example, 12000 bytes at 5760 give
        /// 5760, 5760 and 480.
        /// </summary>
        private static IEnumerable<byte[]> GetPartitions(IReadOnlyList<byte> data, int partitionSize)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            if (partitionSize < 1)
                throw new ArgumentOutOfRangeException(nameof(partitionSize), partitionSize, "Partition size must be positive.");
            byte[] array = data as byte[];
            if (array != null)
            {
                int fullPartitions = data.Count / partitionSize;
                if (fullPartitions > 0)
                {
                    for (int i = 0; i < fullPartitions; ++i)
                    {
                        byte[] partition = new byte[partitionSize];
                        Array.Copy(array, i * partitionSize, partition, 0, partitionSize);
                        yield return partition;
                    }
                }
                int size = fullPartitions * partitionSize;
                if (size < data.Count)
                {
                    int danglingSize = data.Count - size;
                    byte[] dangling = new byte[danglingSize];
                    Array.Copy(array, size, dangling, 0, danglingSize);
                    yield return dangling;
                }
            }
            else
            {
                int fullPartitions = data.Count / partitionSize;
                if (fullPartitions > 0)
                {
                    for (int i = 0; i < fullPartitions; ++i)
                    {
                        byte[] partition = new byte[partitionSize];
                        int offset = partitionSize * i;
                        for (int j = 0; j < partitionSize; ++j)
                            partition[j] = data[offset + j];
                        yield return partition;
                    }
                }
                int size = fullPartitions * partitionSize;
                if (size < data.Count)
                {
                    byte[] dangling = new byte[data.Count - size];
                    for (int i = 0; i < dangling.Length; ++i)
                        dangling[i] = data[size + i];
                    yield return dangling;
                }
            }
        } 

        #endregion
        #region Close/Open Methods

        /// <summary>
        /// Held for every port access: reading on the thread, writing each chunk and closing in
        /// Dispose.
        /// </summary>
        private readonly object Lock = new object();
        /// <summary>
        /// Held for a whole Send so the chunks of two concurrent sends never interleave.
        /// </summary>
        private readonly object SendLock = new object();

        /// <summary>
        /// Closes the port after a failure and wakes the thread. Its next pass calls
        /// OpenSerialPort, which reopens the port if the name is still listed.
        /// </summary>
        private void OnError()
        {
            try
            {
                SerialPort.Close();
            }
            catch (IOException)
            {
            }
            ExecuteSignal.Set();
        }

        private void OnSerialPortEvent(object sender, EventArgs e)
        {
            // After cancellation the handler no longer touches ExecuteSignal, which Dispose goes
            // on to release.
            if (CancellationToken.IsCancellationRequested)
                return;
            ExecuteSignal.Set();
        }
        
        /// <summary>
        /// Otevře sériový port.
        /// </summary>
        /// <returns>Je aktuálně otevřeno spojení mezi sériovým portem a externím zařízením?</returns>
        private bool OpenSerialPort()
        {
            // An already open port just confirms IsReady.
            if (SerialPort.IsOpen)
            {
                IsReady = true;
            }
            else
            {
                try
                {
                    // Opens the port only when the system lists its name, so a missing device
                    // gives not ready instead of throwing. IOException and
                    // UnauthorizedAccessException, such as for a port in use, also give false.
                    if (SerialPort.GetPortNames().Contains(SerialPort.PortName))
                    {
                        SerialPort.Open();
                        IsReady = true;
                    }
                    else
                        IsReady = false;
                }
                catch (IOException)
                {
                    IsReady = false;
                }
                catch (UnauthorizedAccessException)
                {
                    IsReady = false;
                }
            }
            return IsReady;
        }

        #endregion
        #region Background Thread

        private void BackgroundThreadEntryPoint()
        {
            // -1 ms means waiting without limit.
            TimeSpan infinity = TimeSpan.FromMilliseconds(-1);
            // Zero for the first pass so the port is tried at once.
            TimeSpan timeout = TimeSpan.Zero;
            while (!CancellationToken.IsCancellationRequested)
            {
                // Wakes on a port event, after an error, on Dispose, or when the timeout ends.
                ExecuteSignal.WaitOne(timeout);
                if (CancellationToken.IsCancellationRequested)
                    return;
                lock (Lock)
                {
                    // Checked again inside the lock because Dispose may have cancelled while this
                    // thread waited for Lock.
                    if (CancellationToken.IsCancellationRequested)
                        return;
                    if (!OpenSerialPort())
                    {
                        // Port unavailable: try again every ResponseTime until it opens.
                        timeout = ResponseTime;
                        continue;
                    }
                    // Connected: sleep until a port event signals new data.
                    timeout = infinity;
                    int bytesToRead;
                    try
                    {
                        bytesToRead = SerialPort.BytesToRead;
                    }
                    catch (InvalidOperationException)
                    {
                        OnError();
                        continue;
                    }
                    // The wake-up brought no data, such as after a pin or error event.
                    if (bytesToRead < 1)
                        continue;
                    byte[] buffer = new byte[bytesToRead];
                    int bytesRead;
                    try
                    {
                        bytesRead = SerialPort.Read(buffer, 0, buffer.Length);
                    }
                    catch (InvalidOperationException)
                    {
                        OnError();
                        continue;
                    }
                    catch (IOException)
                    {
                        OnError();
                        continue;
                    }
                    if (bytesRead == 0)
                    {
                        // A read that returns no bytes although BytesToRead was positive is
                        // treated as a broken link.
                        OnError();
                        continue;
                    }
                    // Passes the array as is when it is full, otherwise a segment over just the
                    // bytes read. Handlers run on this thread while Lock is held.
                    if (bytesRead == buffer.Length)
                        OnDataReceived(buffer);
                    else
                        OnDataReceived(new ArraySegment<byte>(buffer, 0, bytesRead));
                }
            }
        }

        #endregion
        #region DataReceived Event

        public event EventHandler<AdapterDataEventArgs> DataReceived;

        /// <summary>
        /// The delegate is copied first, so a handler removed on another thread between the check
        /// and the call can't leave it null.
        /// </summary>
        private void OnDataReceived(AdapterDataEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException(nameof(e));
            var handler = DataReceived;
            if (handler != null)
                handler(this, e);
        }

        private void OnDataReceived(IReadOnlyList<byte> data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            OnDataReceived(new AdapterDataEventArgs(data, DateTime.Now));
        }

        #endregion
        #region DataSent Event

        /// <summary>
        /// Raised once per written chunk, not once per Send call.
        /// </summary>
        public event EventHandler<AdapterDataEventArgs> DataSent;

        private void OnDataSent(AdapterDataEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException(nameof(e));
            var handler = DataSent;
            if (handler != null)
                handler(this, e);
        }
        
        private void OnDataSent(IReadOnlyList<byte> data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            OnDataSent(new AdapterDataEventArgs(data, DateTime.Now));
        }
        
        #endregion
        #region IsReadyChanged Event
        /// <summary>
        /// Raised from whichever thread changed IsReady: the background thread or a caller of Send.
        /// </summary>
        public event EventHandler<AdapterIsReadyChangedEventArgs> IsReadyChanged;

        private void OnIsReadyChanged(AdapterIsReadyChangedEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException(nameof(e));
            var handler = IsReadyChanged;
            if (handler != null)
                handler(this, e);
        }

        private void OnIsReadyChanged(bool isReady)
        {
            OnIsReadyChanged(new AdapterIsReadyChangedEventArgs(isReady, DateTime.Now));
        }
        #endregion

        #region Send

        /// <summary>
        /// Odeslat celý blok dat jejich rozložením na jednotlivé rámce dle potřeby.
        /// </summary>
        /// <param name="data">Data k odeslání.</param>
        public void Send(IReadOnlyList<byte> data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            lock (SendLock)
            {
                // Chunks are PartitionSize bytes, and Lock is taken per chunk so the background
                // thread can read replies between chunks.
                foreach (byte[] partition in GetPartitions(data, PartitionSize))
                {
                    lock (Lock)
                    {
                        if (CancellationToken.IsCancellationRequested)
                            return;
                        // Opens the port if needed; if it can't, the remaining data is dropped
                        // without an exception, and callers see this only as a missing reply.
                        if (!OpenSerialPort())
                            return;
                        // Any write failure, including a WriteTimeout expiry, closes the port,
                        // wakes the thread to reconnect and abandons the remaining chunks.
                        try
                        {
                            SerialPort.Write(partition, 0, partition.Length);
                            OnDataSent(partition);
                        }
                        catch (InvalidOperationException)
                        {
                            OnError();
                            return;
                        }
                        catch (TimeoutException)
                        {
                            OnError();
                            return;
                        }
                        catch (IOException)
                        {
                            OnError();
                            return;
                        }
                    }
                }
            }
        }

        #endregion

        #region Close Port

        /// <summary>
        /// Does nothing when the port is missing or already closed. Otherwise it discards pending
        /// bytes in both directions before closing and swallows any exception. IsReady is left
        /// unchanged.
        /// </summary>
        public void ClosePort()
        {
            if ((SerialPort == null) || (!SerialPort.IsOpen))
                return;
            try
            {
                SerialPort.DiscardOutBuffer();
                SerialPort.DiscardInBuffer();
                SerialPort.Close();
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Auto-reset event that wakes the background thread.
        /// </summary>
        private AutoResetEvent ExecuteSignal;
        private bool BackingFieldIsReady;
        private CancellationTokenSource CancellationTokenSource;
        private SerialPort SerialPort;
        private Thread BackgroundThread;
        private readonly CancellationToken CancellationToken;
        /// <summary>
        /// Bytes per write chunk, at least 1, fixed in the constructor.
        /// </summary>
        private readonly int PartitionSize;
        /// <summary>
        /// Both the retry interval while disconnected and the basis for PartitionSize.
        /// </summary>
        private readonly TimeSpan ResponseTime;

        public void Dispose()
        {
            // Cancels and wakes the thread first so it leaves its wait and exits, then joins it
            // before the port and signal are released.
            if (CancellationTokenSource != null)
                CancellationTokenSource.Cancel();
            if (ExecuteSignal != null)
                ExecuteSignal.Set();
            if (BackgroundThread != null)
            {
                // Join would throw on a thread that was never started, as when the constructor
                // failed before Start.
                if (!BackgroundThread.ThreadState.HasFlag(ThreadState.Unstarted))
                    BackgroundThread.Join();
                BackgroundThread = null;
            }
            // Taken so closing can't overlap a Send chunk in progress.
            lock (Lock)
            {
                if (SerialPort != null)
                {
                    ClosePort();
                    try
                    {
                        SerialPort.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                    // Handlers are removed after the port is disposed; OnSerialPortEvent already
                    // ignores events once cancelled.
                    SerialPort.DataReceived -= OnSerialPortEvent;
                    SerialPort.Disposed -= OnSerialPortEvent;
                    SerialPort.ErrorReceived -= OnSerialPortEvent;
                    SerialPort.PinChanged -= OnSerialPortEvent;
                    SerialPort = null;
                }
                if (ExecuteSignal != null)
                {
                    ExecuteSignal.Dispose();
                    ExecuteSignal = null;
                }
                if (CancellationTokenSource != null)
                {
                    CancellationTokenSource.Dispose();
                    CancellationTokenSource = null;
                }
                // From here on IsReady reports false.
                IsDisposed = true;
            }
        }

        #endregion
    }
}
