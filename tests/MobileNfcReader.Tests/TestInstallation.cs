using System;
using System.IO;

namespace MobileNfcReader.Tests
{
  /// <summary>
  /// A temporary folder for installation databases; the datastore reads its SQL scripts from the
  /// current directory, which is the test output where they are copied.
  /// </summary>
  internal sealed class TestInstallation : IDisposable
  {
    static TestInstallation()
    {
      Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
    }

    public TestInstallation()
    {
      Folder = Path.Combine(Path.GetTempPath(), "MobileNfcReaderTests", Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(Folder);
    }

    public string Folder { get; private set; }

    public string PathOf(string name)
    {
      return Path.Combine(Folder, name + ".sqlite");
    }

    public void Dispose()
    {
      try
      {
        Directory.Delete(Folder, true);
      }
      catch (IOException)
      {
      }
    }
  }
}
