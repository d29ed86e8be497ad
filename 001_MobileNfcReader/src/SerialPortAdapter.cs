using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;

namespace MobileNfcReader
{
  internal sealed class SerialPortAdapter : IAdapter
  {
    public event EventHandler<AdapterDataEventArgs> DataReceived;

    public event EventHandler<AdapterIsReadyChangedEventArgs> IsReadyChanged;

    public SerialPortAdapter(string portName, int baudRate, int dataBits, Parity parity, StopBits stopBits, TimeSpan readTimeout)
    {
      SerialPort = new SerialPort();

      try
      {
        SerialPort.PortName = portName;
        SerialPort.BaudRate = baudRate;
        SerialPort.DataBits = dataBits;
        SerialPort.Parity = parity;
        SerialPort.StopBits = stopBits;
        SerialPort.ReadTimeout = (int)readTimeout.TotalMilliseconds;

        SerialPort.Open();
      }
      catch
      {
        Dispose();
        throw;
      }

      Task.Run(() => DataListener());
    }

    private SerialPort SerialPort;

    public bool IsReady { get; private set; }

    private void DataListener()
    {
      while (SerialPort != null)
      {
        try
        {
          var buffer = new byte[SerialPort.BytesToRead];
          var bytesRead = SerialPort.Read(buffer, 0, buffer.Length);

          Array.Resize(ref buffer, bytesRead);
          OnDataReceived(new AdapterDataEventArgs(buffer, DateTime.Now));
        }
        catch (TimeoutException)
        {
        }
        catch
        {
          return;
        }
      }
    }

    public bool Send(IReadOnlyList<byte> data)
    {
      if (!IsReady)
        return false;

      try
      {
        var buffer = data as byte[] ?? data.ToArray();
        SerialPort.Write(buffer, 0, buffer.Length);
      }
      catch
      {
        return false;
      }
      return true;
    }

    public void Dispose()
    {
      ClosePort();
    }

    private void OnDataReceived(AdapterDataEventArgs e)
    {
      DataReceived?.Invoke(this, e);
    }

    public void ClosePort()
    {
      if (SerialPort != null)
      {
        SerialPort.Dispose();
        SerialPort = null;
      }
    }
  }
}
