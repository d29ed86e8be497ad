/*
 * Finds readers among the machine's serial ports and keeps one ComInterface per port in a shared
 * static map. Scan lists serial ports through WMI, keeps those whose Name contains a fixed text,
 * disposes the previous interfaces and probes the found ports in parallel. Lock serializes Scan
 * and Dispose, while the parallel workers also lock PortNames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;

namespace MobileNfcReader
{
  public class MobileNfcReaderDevice
  {
    private static readonly object Lock = new object();
    private static readonly Dictionary<string, ComInterface> PortNames = new Dictionary<string, ComInterface>();

    public static void Dispose()
    {
      lock (Lock)
      lock (PortNames)
      {
        foreach (var comInterface in PortNames.Values)
        {
          comInterface.Dispose();
        }
        PortNames.Clear();
      }
    }

    public static IReadOnlyList<ComInterface> Scan()
    {
      lock (Lock)
      {
        var foundPortNames = new HashSet<string>();
        // A WMI failure is ignored and leaves the set empty, so Scan then returns no interfaces.
        try
        {
          using (var searcher = new ManagementObjectSearcher("Select * from Win32_SerialPort"))
          {
            using (var collection = searcher.Get())
            {
              foreach (var managementObject in collection)
              {
                if (managementObject["Name"].ToString().Contains("NFC Mobile Tool"))
                {
                  foundPortNames.Add(managementObject["DeviceID"].ToString());
                }
              }
            }
          }
        }
        catch (ManagementException)
        {
        }

        foreach (var kvp in PortNames)
        {
          kvp.Value.Dispose();
        }
        PortNames.Clear();

        // Each port is probed on its own worker. The call returns only when all workers finish, so
        // the snapshot below is complete.
        Parallel.ForEach(foundPortNames, ScanInternal);

        return PortNames.Values.ToArray();
      }
    }

    private static void ScanInternal(string portName)
    {
      lock (PortNames)
      {
        if (PortNames.ContainsKey(portName))
        {
          var comInterface = PortNames[portName];
          PortNames.Remove(portName);
          comInterface.Dispose();
        }
      }

      ComInterface com = null;
      try
      {
        com = new ComInterface(portName);
        // A port counts as a reader only if it answers KeepAlive and accepts the clock; otherwise
        // finally disposes it.
        if (!com.KeepAlive())
          return;

        if (!com.SetDateTime(DateTime.Now))
          return;

        // The result is ignored, so a reader with partial info is still registered.
        com.RetrieveDeviceInfo();
        lock (PortNames)
        {
          PortNames.Add(portName, com);
          // The port is closed while the interface is kept for later commands.
          com.ClosePort();
          // Clearing com stops finally from disposing the registered interface.
          com = null;
        }
      }
      catch
      {
        lock (PortNames)
        {
          PortNames.Remove(portName);
        }
      }
      finally
      {
        if (com != null)
          com.Dispose();
      }
    }
  }
}
