/*
 * The lock import window's model. It lists the lock UIDs that the NFC Mobile Tool holds; Import
 * creates a lock for each UID that has none yet (a copy of the settings' template lock, linked to
 * the root group) and, when reading logs is enabled, stores the logs of every listed lock.
 */
using MobileNfcReader.Gui.Models;
using MobileNfcReader.Gui.Properties;
using MobileNfcReader.Gui.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MobileNfcReader.Gui.ViewModels
{
    public class ImportLocksViewModel : ViewModel
    {
        private readonly ComInterface Device;

        public ImportLocksViewModel(ComInterface device)
        {
            Device = device;
            // A null UID list becomes empty, so Status reports zero found and Import stays
            // disabled.
            LockUids = device.GetLockUids() ?? new string[0];
            Status = string.Format(Resources.ImportLocksFound, LockUids.Count);

            // Import is enabled only while at least one UID is listed; the command starts the
            // import without waiting for it.
            Import = new DelegateCommand(() => LockUids.Count > 0, async () => await DoImportAsync());
            Close = new DelegateCommand(() => OnCloseRequest());
        }

        #region Properties

        public IReadOnlyList<string> LockUids { get; private set; }

        private string BackingFieldStatus;
        public string Status
        {
            get { return BackingFieldStatus; }
            private set
            {
                if (BackingFieldStatus == value) return;
                BackingFieldStatus = value;
                OnPropertyChanged(nameof(Status));
            }
        }

        public ICommand Import { get; private set; }
        public ICommand Close { get; private set; }

        #endregion

        #region Events

        /// <summary>
        /// Raised only by the Close command.
        /// </summary>
        public event Action CloseRequest;
        private void OnCloseRequest()
        {
            CloseRequest?.Invoke();
        }

        #endregion

        #region Import

        /// <summary>
        /// UIDs are handled one at a time in list order, each awaited in turn.
        /// </summary>
        private async Task DoImportAsync()
        {
            MainViewModel main = MainViewModel.Instance;
            bool isReadLogsEnabled = SettingsViewModel.Instance.ApplicationSettings.IsReadLogsEnabled;
            int newLocks = 0;
            int records = 0;

            foreach (string uid in LockUids)
            {
                // Locks are matched by exact string equality of Uid, so a UID written differently
                // creates a second lock.
                LockViewModel lockViewModel = main.Locks.FirstOrDefault(l => l.Uid == uid);
                if (lockViewModel == null)
                {
                    lockViewModel = new LockViewModel();
                    // The template lock's values are copied first and Uid is set after, so the new
                    // lock never keeps the template's UID.
                    SettingsViewModel.Instance.Lock.CopyTo(lockViewModel, false);
                    lockViewModel.Uid = uid;
                    // The lock is stored before it is linked, so the link refers to a stored lock.
                    await main.Datastore.CreateAsync(lockViewModel);
                    main.Locks.Add(lockViewModel);

                    // Without a root group the new lock is still created and counted, but linked
                    // to no group.
                    GroupViewModel rootGroup = main.RootGroup.FirstOrDefault();
                    if (rootGroup != null)
                    {
                        await main.Datastore.LinkAsync(rootGroup, lockViewModel);
                        rootGroup.Locks.Add(lockViewModel);
                    }
                    newLocks++;
                }

                // This check covers both new and already known locks.
                if (!isReadLogsEnabled)
                {
                    continue;
                }

                // GetLogs runs on a pool thread; its callback puts each file name being read into
                // Status, and a null result skips the lock with its records untouched.
                IReadOnlyDictionary<string, byte[]> files = await Task.Run(() => Device.GetLogs(uid, true, name => Status = string.Format(Resources.ImportLocksReading, name)));
                if (files == null)
                {
                    continue;
                }

                // Each file's bytes may yield any number of records; ToArray fixes the list so it
                // is enumerated once.
                IReadOnlyList<LogViewModel> logs = files.Values.SelectMany(LogViewModel.FromLogFile).ToArray();
                foreach (LogViewModel log in logs)
                {
                    await main.Datastore.CreateAsync(lockViewModel, log, log.Timestamp, "LockId");
                }
                // The record count adds up over all locks, for the final status.
                records += logs.Count;

                // OrderBy is stable, so among records with equal timestamps the last in file order
                // sets the battery voltage.
                LogViewModel newest = logs.OrderBy(l => l.Timestamp).LastOrDefault();
                if (newest != null)
                {
                    lockViewModel.BatteryVoltage = newest.BatteryVoltage;
                    await main.Datastore.SaveAsync(lockViewModel);
                }
            }

            // For example, two new locks and 150 stored records are reported as those two numbers
            // in the ImportLocksDone text.
            Status = string.Format(Resources.ImportLocksDone, newLocks, records);
            DebugView.Log("Import locks from " + Device.Name + ": " + newLocks + " new locks, " + records + " log records");
        }

        #endregion
    }
}
