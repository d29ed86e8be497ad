/*
 * Application object that applies the saved culture and uses a named mutex to allow one running
 * instance per machine. On startup it registers a crash handler and creates the main window, and
 * on exit it disposes the datastore, the device and the mutex. The title properties share one
 * resource format string and differ only in the separator they insert. The crash handler appends
 * the exception chain to errors.log in the user data folder, trimming an oversized file first. If
 * writing fails, it shows the report in a message box instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using MobileNfcReader.Gui.Models;
using MobileNfcReader.Gui.Properties;
using MobileNfcReader.Gui.ViewModels;
using MobileNfcReader.Gui.Views;

namespace MobileNfcReader.Gui
{
  public partial class App : Application
  {
    public static App Instance { get; private set; }

    /// <summary>
    /// Hard-wired to Normal, so the title always comes from the TitleShort resource.
    /// </summary>
    public static AppCompileMode CompileMode
    {
      get { return AppCompileMode.Normal; }
    }    

    public string CurrentCultureCode = "";
    private IDatastore Datastore = null;
    
    private const string AppGUID = "723F6F1D-4187-4620-8FB0-519B9FB41F01";
    /// <summary>
    /// The Global\ prefix makes the name machine-wide across user sessions, so a second copy
    /// started by another user also fails the check.
    /// </summary>
    private Mutex AppMutex = new Mutex(false, @"Global\" + AppGUID);

    /// <summary>
    /// Fills {0} of the title resource with " | ", while ApplicationPath fills it with " - ", which
    /// avoids the "|" that Windows file names do not allow.
    /// </summary>
    public static string ApplicationTitle
    {
      get { return String.Format(App.UnformattedApplicationTitle, " | "); }
    }
    public static string ApplicationPath
    {
      get { return String.Format(App.UnformattedApplicationTitle, " - "); }
    }
    private static string UnformattedApplicationTitle
    {
    get
    {
      switch (CompileMode)
      { 
      case AppCompileMode.Ixdabex: return MobileNfcReader.Gui.Properties.Resources.TitleShort_Ixdabex;
      case AppCompileMode.Zallevia: return MobileNfcReader.Gui.Properties.Resources.TitleShort_Zallevia;
      case AppCompileMode.Normal: 
      default:
      return MobileNfcReader.Gui.Properties.Resources.TitleShort;
      }
    }
    }


    /// <summary>
    /// The culture is set first so that resource strings, including the duplicate-instance warning,
    /// appear in the saved language. Shutdown only requests the exit, so construction still
    /// completes.
    /// </summary>
    public App()
    {
      SetCultureFromSettings();

      if (CheckIfAnotherAppInstanceIsAlreadyRunning())
      {
        App.Current.Shutdown();
      }
    }

    void OnExit(object sender, ExitEventArgs e)
    {
      Datastore = MainViewModel.Instance.Datastore;
      if (Datastore != null)
      {
        Datastore.Dispose();
        Datastore = null;
      }
      
      MobileNfcReaderDevice.Dispose();

      if (AppMutex != null)
      {
        AppMutex.Dispose();
      }
    }

    void OnStartup(object sender, StartupEventArgs e)
    {
      if (App.Instance != null)
        return;

      App.Instance = this;
      // Registered before the main window is built, so exceptions thrown while constructing it are
      // logged too.
      AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            
      this.MainWindow = new MainView();
    }

    /// <summary>
    /// A zero timeout tests the mutex without waiting. On success this process owns the mutex for
    /// its lifetime; otherwise the user is warned and true is returned.
    /// </summary>
    private bool CheckIfAnotherAppInstanceIsAlreadyRunning()
    {
      // check mutex to prevent starting the program more than once

      if (!AppMutex.WaitOne(0, false))
      {
        MessageBox.Show(MobileNfcReader.Gui.Properties.Resources.ErrorMultipleAppInstances, MobileNfcReader.Gui.Properties.Resources.TitleShort, MessageBoxButton.OK, MessageBoxImage.Exclamation);

        return true;
      }
      else
        return false;
    }

    /// <summary>
    /// Outer and inner lines are kept in separate lists so the file shows A, then B, then C when A
    /// wraps B and B wraps C.
    /// </summary>
    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {

      List<String> lines = new List<string>();
      List<String> innerlines = new List<string>();
      lines.Add("--------------------------");
      lines.Add("--> Unhandled Exception");            
      lines.Add("Timestamp: " + DateTime.Now.ToString());

      AssemblyInfoViewModel ainfo = new AssemblyInfoViewModel(typeof(App).Assembly);
      lines.Add(String.Format("AppName: {0}, Version: {1}", ainfo.Title, ainfo.Version));

      if (e.ExceptionObject is Exception)
      {
        Exception ex = (Exception)e.ExceptionObject;

        lines.Add("Source: " + ex.Source);
        lines.Add("Message: " + ex.Message);
        lines.Add("StackTrace: " + ex.StackTrace);

        Exception inner = ex.InnerException;
        while (inner != null)
        {
          innerlines.Add("--> Inner Exception");
          innerlines.Add("Source: " + inner.Source);
          innerlines.Add("Message: " + inner.Message);
          innerlines.Add("StackTrace: " + inner.StackTrace);

          inner = inner.InnerException;
        }
      }
      else
      {
        lines.Add("<< Invalid Exception-Type >>: " + e.ExceptionObject.GetType().ToString());
      }


      string errfilepath = Path.Combine(Installation.DEFAULT_USER_DATA_PATH, "errors.log");

      try
      {
        // Check size, and delete oldest entries
        FileStream fs = File.Open(errfilepath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
        if (fs != null)
        {
          // Example: a 12,582,912-byte file exceeds 10,485,760 bytes, so it is read whole and
          // recreated empty. Its last 5,242,880 bytes, starting at offset 7,340,032, are then
          // written back, keeping the newest half of the limit.
          int maxsize = 10 * 1024 * 1024;    // 10 Mb
          if (fs.Length > maxsize)
          {
            byte[] doomed = new byte[(int)fs.Length];
            int read = fs.Read(doomed, 0, (int)fs.Length);   // "read" should be the same as "fs.Length"
            fs.Close();
            fs = new FileStream(errfilepath, FileMode.Create);
            fs.Write(doomed, doomed.Length - maxsize/2, maxsize/2);
          }
        }
        fs.Close();

        File.AppendAllLines(Path.Combine(Installation.DEFAULT_USER_DATA_PATH, "errors.log"), lines.Concat(innerlines), Encoding.UTF8);
        MessageBox.Show(String.Format(MobileNfcReader.Gui.Properties.Resources.ErrorUnexpectedException, errfilepath), MobileNfcReader.Gui.Properties.Resources.TitleShort, MessageBoxButton.OK, MessageBoxImage.Error);
      }
      catch
      {
        // Reached when opening, trimming or appending throws. The message box then shows only the
        // outer exception lines, not innerlines.
        StringBuilder sb = new StringBuilder();
        foreach (String line in lines)
        {
          sb.Append(line).Append("\n");
        }
        MessageBox.Show(String.Format(MobileNfcReader.Gui.Properties.Resources.ErrorLoggingUnexpectedException, errfilepath, sb.ToString()), MobileNfcReader.Gui.Properties.Resources.TitleShort, MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// An unknown culture name makes CreateSpecificCulture throw, and the empty catch keeps the
    /// default culture but still records the code. InitializeAfterCultureDetermination runs even
    /// when no culture is saved.
    /// </summary>
    private void SetCultureFromSettings()
    { 
      if (SettingsViewModel.Instance.ApplicationSettings.Culture != null &&
          SettingsViewModel.Instance.ApplicationSettings.Culture.Length > 0)
      {
        try
        { 
          System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CreateSpecificCulture(SettingsViewModel.Instance.ApplicationSettings.Culture);
          MobileNfcReader.Gui.Properties.Resources.Culture = culture;
          System.Threading.Thread.CurrentThread.CurrentUICulture = culture;        
        }
        catch
        { 
        }

        this.CurrentCultureCode = SettingsViewModel.Instance.ApplicationSettings.Culture;
      }

      SettingsViewModel.Instance.InitializeAfterCultureDetermination();
    }

  }
}
