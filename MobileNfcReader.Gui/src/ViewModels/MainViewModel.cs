/*
 * The main window's model, one for the program. InitializeAsync opens the chosen installation's
 * database and loads its categories, attributes, permissions, locks, groups and predefined names.
 * The rest are the jobs of the main menu and the settings screen: attributes, the permission and
 * log CSV files, and the device commands, each of which writes one line to the debug log. Dialogs
 * and message boxes stay in the command methods; the data work is in separate methods.
 */
using Microsoft.Win32;
using MobileNfcReader.Gui.Models;
using MobileNfcReader.Gui.Properties;
using MobileNfcReader.Gui.Views;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace MobileNfcReader.Gui.ViewModels
{
    /// <summary>
    /// Created once through Instance. The collections are made in the constructor and refilled in
    /// place, so views bound to them keep working when InitializeAsync loads another installation.
    /// </summary>
    internal class MainViewModel : ViewModel
    {
        #region Constructor

        /// <summary>
        /// Private, so Instance is the only way to get the object. The commands wrap the Do
        /// methods, and the dialogs live inside those methods.
        /// </summary>
        private MainViewModel()
        {
            Categories = new SmartObservableCollection<CategoryViewModel>();
            CategoryById = new Dictionary<string, CategoryViewModel>();
            Attributes = new SmartObservableCollection<AttributeViewModel>();
            Permissions = new SmartObservableCollection<PermissionViewModel>();
            Locks = new SmartObservableCollection<LockViewModel>();
            RootGroup = new SmartObservableCollection<GroupViewModel>();

            FormatSdCard = new DelegateCommand(() => DoFormatSdCard());
            DownloadFirmware = new DelegateCommand(() => DoDownloadFirmware());
            ImportLocks = new DelegateCommand(() => DoImportLocks());
            // The async lambdas await the import and export tasks, so a DelegateCommand only
            // starts them. The import method catches its own exceptions and shows them.
            ImportPermissions = new DelegateCommand(async () => await DoImportPermissionsAsync());
            ExportPermissions = new DelegateCommand(async () => await DoExportPermissionsAsync());
            ExportLogs = new DelegateCommand(async () => await DoExportLogsAsync());
        }

        #endregion

        #region Properties

        /// <summary>
        /// The database path of the chosen installation.
        /// </summary>
        public string InstallationPath { get; set; }

        /// <summary>
        /// Null until InitializeAsync runs, and replaced on each call.
        /// </summary>
        public IDatastore Datastore { get; private set; }

        public SmartObservableCollection<CategoryViewModel> Categories { get; private set; }

        /// <summary>
        /// Replaced by a new dictionary on each load rather than refilled. ImportPermissionsAsync
        /// looks up the category ids "0", "1" and "2" here.
        /// </summary>
        public IReadOnlyDictionary<string, CategoryViewModel> CategoryById { get; private set; }

        public SmartObservableCollection<AttributeViewModel> Attributes { get; private set; }

        public SmartObservableCollection<PermissionViewModel> Permissions { get; private set; }

        public SmartObservableCollection<LockViewModel> Locks { get; private set; }

        /// <summary>
        /// Holds the root group alone, for the group trees.
        /// </summary>
        public SmartObservableCollection<GroupViewModel> RootGroup { get; private set; }

        private bool BackingFieldIsAdminMode;
        public bool IsAdminMode
        {
            get { return BackingFieldIsAdminMode; }
            set
            {
                if (BackingFieldIsAdminMode == value) return;
                BackingFieldIsAdminMode = value;
                OnPropertyChanged(nameof(IsAdminMode));
            }
        }

        private GroupViewModel BackingFieldCurrentGroupOfInterest;
        /// <summary>
        /// The group picked in the main window's group tree; null while a lock is picked instead.
        /// </summary>
        public GroupViewModel CurrentGroupOfInterest
        {
            get { return BackingFieldCurrentGroupOfInterest; }
            set
            {
                if (BackingFieldCurrentGroupOfInterest == value) return;
                BackingFieldCurrentGroupOfInterest = value;
                OnPropertyChanged(nameof(CurrentGroupOfInterest));
                // IsGroupsActive derives from this property, so both notices go out together.
                OnPropertyChanged(nameof(IsGroupsActive));
            }
        }

        public bool IsGroupsActive
        {
            get { return CurrentGroupOfInterest != null; }
        }

        public ICommand FormatSdCard { get; private set; }
        public ICommand DownloadFirmware { get; private set; }
        public ICommand ImportLocks { get; private set; }
        public ICommand ImportPermissions { get; private set; }
        public ICommand ExportPermissions { get; private set; }
        public ICommand ExportLogs { get; private set; }

        #endregion

        #region Initialization

        /// <summary>
        /// Disposes any open datastore before opening the new path, so calling it again switches
        /// installations. A cyclic backup is made before anything is read. The load order is
        /// categories, attributes, permissions, locks, then groups, whose links need the locks and
        /// permissions already read.
        /// </summary>
        public async Task InitializeAsync()
        {
            if (Datastore != null)
            {
                Datastore.Dispose();
                Datastore = null;
            }
            Datastore = new SQLiteDatastore(InstallationPath, 0);
            await Datastore.CreateCyclicBackupAsync();

            CategoryViewModel[] categories = await Datastore.GetAsync<CategoryViewModel>();
            // ToDictionary throws if two categories share an Id.
            CategoryById = categories.ToDictionary(c => ((IDatastoreObject)c).Id);
            Categories.Reset(categories);
            Attributes.Reset(await Datastore.GetAsync<AttributeViewModel>());

            // The permissions are loaded and kept before the locks: linked permissions must come
            // from the datastore's cache.
            Permissions.Reset(await Datastore.GetAsync<PermissionViewModel>());

            LockViewModel[] locks = await Datastore.GetAsync<LockViewModel>();
            foreach (LockViewModel lockViewModel in locks)
            {
                // Each lock's links are read one after another. The collection is reset only
                // afterwards, so the UI never sees a lock without its permissions.
                lockViewModel.Permissions.Reset(await Datastore.GetLinkedAsync<PermissionViewModel>(lockViewModel));
            }
            Locks.Reset(locks);

            GroupViewModel[] groups = await Datastore.GetAsync<GroupViewModel>();
            foreach (GroupViewModel group in groups)
            {
                group.Locks.Reset(await Datastore.GetLinkedAsync<LockViewModel>(group));
                group.Permissions.Reset(await Datastore.GetLinkedAsync<PermissionViewModel>(group));
            }
            // A second pass, after every group is loaded, so a parent is found whatever order the
            // rows came in.
            foreach (GroupViewModel group in groups)
            {
                group.Parent = groups.FirstOrDefault(g => g.Id == group.ParentId);
                if (group.Parent != null)
                {
                    group.Parent.ChildGroups.Add(group);
                }
            }
            // Take(1) keeps only the first group without a parent. Any further parentless groups
            // load, but they do not appear in the trees.
            RootGroup.Reset(groups.Where(g => g.Parent == null).Take(1));
            // The old selection refers to groups from the previous load, so it is cleared.
            CurrentGroupOfInterest = null;

            ManagePredefinedNamesViewModel.Instance.PredefinedNames = new SmartObservableCollection<PredefinedNameViewModel>(await Datastore.GetAsync<PredefinedNameViewModel>());
        }

        #endregion

        #region Categories and Attributes

        public Task SaveCategoryAsync(CategoryViewModel category)
        {
            return Datastore.SaveAsync(category);
        }

        public Task SaveAttributeAsync(AttributeViewModel attribute)
        {
            return Datastore.SaveAsync(attribute);
        }

        public async Task<AttributeViewModel> CreateAttributeAsync(CategoryViewModel category, string value)
        {
            // Inserts the row with its category id and value and adds the result to Attributes. No
            // permission is linked here.
            AttributeViewModel attribute = await Datastore.CreateAsync<AttributeViewModel>(new Dictionary<string, string>
            {
                { "CategoryId", ((IDatastoreObject)category).Id },
                { "Value", value }
            });
            Attributes.Add(attribute);
            return attribute;
        }

        /// <summary>
        /// Asks first; on Yes deletes the attribute, takes it from every permission and returns true.
        /// </summary>
        public async Task<bool> DeleteAttribute(AttributeViewModel attribute)
        {
            // The default result is Cancel, so only an explicit Yes deletes anything.
            if (MessageBox.Show(Resources.MessageDeleteAttribute, Resources.TitleShort, MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Cancel) != MessageBoxResult.Yes)
            {
                return false;
            }

            await Datastore.DeleteAsync(attribute);
            Attributes.Remove(attribute);
            // Each permission holding this attribute gets NONE in its category.
            // InvalidateSelectedAttributes then makes bindings read the selection again.
            foreach (PermissionViewModel permission in Permissions.Where(p => p.SelectedAttributeByCategoryId[attribute.CategoryId] == attribute))
            {
                permission.SelectedAttributeByCategoryId[attribute.CategoryId] = AttributeViewModel.NONE;
                permission.InvalidateSelectedAttributes();
            }
            return true;
        }

        #endregion

        #region Locks

        public LockViewModel SelectedLock
        {
            // Computed on each read with no change notice. Null when no lock is selected, and the
            // first one when several are.
            get { return Locks.FirstOrDefault(l => l.IsSelected); }
        }

        public void InvalidateBatteryIcons()
        {
            // Used when the battery state must be read again for every lock at once.
            foreach (LockViewModel lockViewModel in Locks)
            {
                lockViewModel.InvalidateBatteryState();
            }
        }

        #endregion

        #region Permission CSV Files

        private async Task DoImportPermissionsAsync()
        {
            OpenFileDialog dialog = new OpenFileDialog { Filter = "CSV (*.csv)|*.csv" };
            // Cancelling the dialog ends the command without touching any data.
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            try
            {
                List<IReadOnlyDictionary<string, string>> rows = await CSVExportImport.Import(dialog.FileName);
                await ImportPermissionsAsync(rows);
                // The count is the number of rows, updated and created alike. If an exception
                // stops the import, rows handled before it stay imported and the message box shows
                // the error.
                MessageBox.Show(string.Format(Resources.ImportPermissionsDone, rows.Count), Resources.TitleShort, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Creates each imported permission, or updates the one with the same UID, and links the
        /// attribute of each category column, creating the attribute where it is new.
        /// </summary>
        public async Task ImportPermissionsAsync(IEnumerable<IReadOnlyDictionary<string, string>> rows)
        {
            foreach (IReadOnlyDictionary<string, string> row in rows)
            {
                // A throwaway permission runs the row's UID through ApplyFilledUpUid, so the
                // lookup compares the UID in the form that the permission class produces.
                // row["Uid"] throws KeyNotFoundException when the column is missing.
                PermissionViewModel probe = new PermissionViewModel();
                probe.Uid = row["Uid"];
                probe.ApplyFilledUpUid();

                PermissionViewModel permission = Permissions.FirstOrDefault(p => p.Uid == probe.Uid);
                if (permission == null)
                {
                    // A new permission is built from the whole row. An existing one only takes
                    // FirstName and LastName from it.
                    permission = await Datastore.CreateAsync<PermissionViewModel>(row);
                    Permissions.Add(permission);
                }
                else
                {
                    permission.FirstName = row["FirstName"];
                    permission.LastName = row["LastName"];
                    await Datastore.SaveAsync(permission);
                }

                // Columns Category0 to Category2 map to category ids "0" to "2". A missing or
                // empty column leaves that category as it is. CategoryById throws if the id is not
                // loaded.
                for (int i = 0; i < 3; i++)
                {
                    string categoryId = i.ToString();
                    string value;
                    if (!row.TryGetValue("Category" + i, out value) || value.Length == 0)
                    {
                        continue;
                    }

                    // The attribute is reused when its category and value match, and created
                    // otherwise. For example, Category1 = "Sales" finds or creates the attribute
                    // "Sales" in category "1".
                    AttributeViewModel attribute = Attributes.FirstOrDefault(a => a.CategoryId == categoryId && a.Value == value)
                                                   ?? await CreateAttributeAsync(CategoryById[categoryId], value);
                    AttributeViewModel oldAttribute = permission.SelectedAttributeByCategoryId[categoryId];
                    if (oldAttribute == attribute)
                    {
                        continue;
                    }
                    // The old link is removed before the new one is added, so a permission keeps
                    // one attribute per category. NONE was never linked, so it is not unlinked.
                    if (oldAttribute != AttributeViewModel.NONE)
                    {
                        await Datastore.UnlinkAsync(permission, oldAttribute);
                    }
                    await Datastore.LinkAsync(permission, attribute);
                    permission.SelectedAttributeByCategoryId[categoryId] = attribute;
                }
                // Runs once per row, after all three categories are settled.
                permission.InvalidateSelectedAttributes();
            }
        }

        private async Task DoExportPermissionsAsync()
        {
            SaveFileDialog dialog = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv" };
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            // Every loaded permission is written. The dialog's result decides only whether the
            // export runs.
            bool success = await CSVExportImport.Export(Permissions, dialog.FileName);
            ShowExportResult(success);
        }

        private async Task DoExportLogsAsync()
        {
            LockViewModel lockViewModel = SelectedLock;
            // The check runs before the dialog, so the user is not asked for a file with no lock
            // to export.
            if (lockViewModel == null)
            {
                MessageBox.Show(Resources.NoLockSelected, Resources.TitleShort, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The suggested file name is the lock's UID.
            SaveFileDialog dialog = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = lockViewModel.Uid };
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            // The log rows come from the datastore, not from the device.
            LogViewModel[] logs = await Datastore.GetLinkedAsync<LogViewModel>(lockViewModel, "LockId", "TimeStamp", "-1");
            bool success = await CSVExportImport.Export(logs, dialog.FileName);
            ShowExportResult(success);
        }

        private static void ShowExportResult(bool success)
        {
            MessageBox.Show(success ? Resources.ExportDone : Resources.ExportFailed, Resources.TitleShort, MessageBoxButton.OK, success ? MessageBoxImage.Information : MessageBoxImage.Error);
        }

        #endregion

        #region Device Commands

        /// <summary>
        /// The owner of the device commands' dialogs. A loop, not a lambda: a lambda over a WPF
        /// type would be cached beside the data methods' lambdas, which then fail to load on Mono.
        /// </summary>
        private static Window ActiveWindow
        {
            get
            {
                // The first active window in Application.Current.Windows wins, and without one the
                // main window owns the dialog.
                foreach (Window window in Application.Current.Windows)
                {
                    if (window.IsActive)
                    {
                        return window;
                    }
                }
                return Application.Current.MainWindow;
            }
        }

        private static void ShowMessage(string message)
        {
            MessageBox.Show(ActiveWindow, message, Resources.TitleShort, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private static ComInterface FindDevice()
        {
            // Only the first device that Scan reports is used. With none, the failure is logged
            // and shown and the method returns null, which every caller checks.
            ComInterface device = MobileNfcReaderDevice.Scan().FirstOrDefault();
            if (device == null)
            {
                DebugView.Log("No NFC Mobile Tool found");
                ShowMessage(Resources.NoDeviceFound);
            }
            return device;
        }

        private void DoFormatSdCard()
        {
            // The admin password is asked before the device scan, so cancelling it leaves the
            // device untouched.
            if (new RequireAdminPasswordView(Resources.FormatSdCardPrompt, ActiveWindow).ShowDialog() != true)
            {
                return;
            }

            ComInterface device = FindDevice();
            if (device == null)
            {
                return;
            }

            // The format gets up to two minutes to finish.
            bool success = device.FormatSdCard(TimeSpan.FromMinutes(2));
            DebugView.Log("Format SD card on " + device.Name + ": " + (success ? "done" : "failed"));
            ShowMessage(success ? Resources.FormatSdCardDone : Resources.FormatSdCardFailed);
        }

        private void DoDownloadFirmware()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            // The order is file, then group, then device, so cancelling either dialog avoids a
            // device scan.
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            SelectGroupView selectGroupView = new SelectGroupView(RootGroup.FirstOrDefault(), "DownloadFirmware") { Owner = ActiveWindow };
            if (selectGroupView.ShowDialog() != true)
            {
                return;
            }

            // The picker works on a copy of the group tree.
            string groupId = (selectGroupView.DataContext as SelectGroupViewModel).SelectedGroup.Id;
            // First throws if the id is not in the tree under RootGroup.
            GroupViewModel group = RootGroup.SelectMany(g => g.SelfAndDescendants()).First(g => g.Id == groupId);

            ComInterface device = FindDevice();
            if (device == null)
            {
                return;
            }

            // Takes the locks of the group and all of its subgroups. Distinct writes a lock linked
            // to several of these groups only once, for example a lock in both a group and its
            // child.
            LockViewModel[] locks = group.SelfAndDescendants().SelectMany(g => g.Locks).Distinct().ToArray();
            string fileName = Path.GetFileName(dialog.FileName);
            // The whole file is read into memory once and the same bytes go to every lock.
            string failedUid = WriteFirmware(device, locks, fileName, File.ReadAllBytes(dialog.FileName));
            DebugView.Log("Download firmware " + fileName + " for " + locks.Length + " locks: " + (failedUid == null ? "done" : "failed at " + failedUid));
            ShowMessage(failedUid == null ? string.Format(Resources.DownloadFirmwareDone, locks.Length) : string.Format(Resources.DownloadFirmwareFailed, failedUid));
        }

        /// <summary>
        /// Writes the file into each lock's folder on the device; returns the UID of the first lock
        /// that failed, or null.
        /// </summary>
        private static string WriteFirmware(ComInterface device, IEnumerable<LockViewModel> locks, string fileName, byte[] data)
        {
            foreach (LockViewModel lockViewModel in locks)
            {
                // The UID is split after seven characters, so "0123456789" gives the folder
                // "/0123456.789". Substring(0, 7) throws on a UID shorter than seven characters.
                string folder = "/" + lockViewModel.Uid.Substring(0, 7) + "." + lockViewModel.Uid.Substring(7);
                // The folder may exist already, which the device refuses; the file is written all the same.
                device.CreateDirectory(folder);

                ComInterface.OpenFileStatus status;
                // The first lock whose file does not open ends the loop. Locks before it have been
                // written already, and later ones are not tried.
                byte handle = device.OpenFile(folder + "/" + fileName, out status);
                if (status != ComInterface.OpenFileStatus.Success)
                {
                    return lockViewModel.Uid;
                }

                // The handle is closed even when the write fails, and both steps must succeed for
                // the lock to count as done.
                bool written = device.WriteBigFile(handle, 0, data, null, null);
                if (!device.CloseFile(handle) || !written)
                {
                    return lockViewModel.Uid;
                }
            }
            return null;
        }

        private void DoImportLocks()
        {
            ComInterface device = FindDevice();
            if (device == null)
            {
                return;
            }

            // The import dialog is modal and gets the found device to work with.
            new ImportLocksView(new ImportLocksViewModel(device)) { Owner = ActiveWindow }.ShowDialog();
        }

        #endregion

        #region Singleton implementation

        private static MainViewModel BackingFieldInstance;

        public static MainViewModel Instance
        {
            get
            {
                // The single instance is created on the first read of Instance, and later reads
                // return it.
                if (BackingFieldInstance == null)
                {
                    BackingFieldInstance = new MainViewModel();
                }
                return BackingFieldInstance;
            }
        }

        #endregion
    }
}
