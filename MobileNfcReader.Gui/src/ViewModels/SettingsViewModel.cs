/*
 * Holds one shared settings-screen model. It copies the stored application settings into a
 * LockViewModel for editing and copies them back on save. The first read of Instance runs the
 * constructor, which loads and upgrades the stored settings and builds the commands and the
 * language list. InitializeAfterCultureDetermination must then run before any command, because it
 * creates Lock and every copy step reads Lock. Save, reload and reset all move values between
 * ApplicationSettings and Lock, plus the few validated fields kept here. Save and reload end by
 * raising CloseRequest, and Save stays disabled while this model or Lock reports validation
 * errors.
 */
using MobileNfcReader;
using MobileNfcReader.Gui.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
namespace MobileNfcReader.Gui.ViewModels
{
    class SettingsViewModel : ViewModel
    {
        /// <summary>
        /// Enabled only while neither this model nor Lock has errors; OnErrorsChanged re-queries it
        /// whenever either error set changes.
        /// </summary>
        public ICommand SaveSettings { get; private set; }
        public ICommand ReloadSettings { get; private set; }
        public ICommand ResetSettings { get; private set; }
        public ICommand FormatSdCard { get { return MainViewModel.Instance.FormatSdCard; } } //forward this to the main view model
        public ICommand DownloadFirmware { get { return MainViewModel.Instance.DownloadFirmware; } }
        /// <summary>
        /// Writes the edited values into the settings object, persists them and closes. A changed
        /// language only takes effect after a restart, so the user is told when the chosen culture
        /// differs from the one the running App uses; that check is skipped when App.Instance is
        /// null.
        /// </summary>
        private void DoSaveSettings()
        {
            CopySettingsFromModel();
            ApplicationSettings.Save();
            if (App.Instance != null && App.Instance.CurrentCultureCode != Instance.ApplicationSettings.Culture)
            {
                MessageBox.Show(Properties.Resources.RestartToChangeLanguage, Properties.Resources.TitleShort, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            OnCloseRequest();
        }
        /// <summary>
        /// Discards unsaved edits by reloading Lock and the validated fields here from the stored
        /// settings, then closes.
        /// </summary>
        private void DoReloadSettings()
        {
            CopySettingsToModel();
            OnCloseRequest();
        }
        /// <summary>
        /// Restores the settings defaults and shows them in Lock, but does not close the screen;
        /// Reset stores the defaults at once, so the new name and the restored hash and culture
        /// are stored with them.
        /// </summary>
        private void DoResetSettings()
        {
            //these are not properly initialized in this context: avoid empty strings by backing them up and restoring them
            var backupHash = ApplicationSettings.AdminPasswordHash;
            var backupCulture = ApplicationSettings.Culture;
            //resetting the whole settings file could help to avoid crashes e.g. when the settings file gets corruped
            ApplicationSettings.Reset();
            //maintain defaults from before
            ApplicationSettings.Name = Properties.Resources.NewLock;
            // Putting back the values read before Reset means a reset never clears the admin
            // password hash or switches the language.
            ApplicationSettings.AdminPasswordHash = backupHash;
            ApplicationSettings.Culture = backupCulture;
            ApplicationSettings.Save();
            //copy to model
            CopySettingsToModel();
        }
        public delegate void CloseRequestHandler(object sender, EventArgs e);
        public event CloseRequestHandler CloseRequest;
        /// <summary>
        /// Raises CloseRequest only when someone has subscribed, and refreshes the main view
        /// model's battery icons in either case.
        /// </summary>
        private void OnCloseRequest()
        {
            if (CloseRequest != null)
            {
                CloseRequest(this, EventArgs.Empty);
            }
            MainViewModel.Instance.InvalidateBatteryIcons();
        }
        /// <summary>
        /// Pushes every stored value into Lock and into the validated string properties here, so a
        /// stored number that fails to parse shows up as an error at once. Lock must already exist,
        /// or this throws.
        /// </summary>
        private void CopySettingsToModel()
        {
            // Device type 2 selects LEGIC_V02; any other stored number, including 0, selects
            // LEGIC_V01.
            if (ApplicationSettings.DeviceType == 2)
                Lock.SelectDeviceType(EDeviceType.LEGIC_V02);
            else
                Lock.SelectDeviceType(EDeviceType.LEGIC_V01);
            Lock.Uid = ApplicationSettings.Uid;
            Lock.Name = ApplicationSettings.Name;
            Lock.DeviceNumber = ApplicationSettings.DeviceNumber;
            Lock.EngineRunningDirection = ApplicationSettings.EngineRunningDirection;
            Lock.EngineRunningTime = ApplicationSettings.EngineRunningTime;
            Lock.Variant = ApplicationSettings.Variant;
            Lock.RelayTime = ApplicationSettings.RelayTime;
            Lock.Password = ApplicationSettings.Password;
            Lock.StatusField.WriteLog = ApplicationSettings.IsReadLogsEnabled;
            // First throws InvalidOperationException when the stored code matches no option key,
            // so each stored function code must be one of the listed options.
            Lock.SelectedAutomaticOpeningFunction = Lock.AutomaticOpeningFunctions.First(p => (int)p.Key == ApplicationSettings.AutomaticOpeningFunction);
            Lock.AutomaticOpeningTime = ApplicationSettings.AutomaticOpeningTime;
            Lock.AutomaticOpeningDelay = ApplicationSettings.AutomaticOpeningDelay;
            Lock.ActivateOfficeFunction = ApplicationSettings.ActivateOfficeFunction;
            Lock.ActivateSound = ApplicationSettings.ActivateSound;
            Lock.SelectedLowBatteryFunction = Lock.LowBatteryFunctions.First(p => (int)p.Key == ApplicationSettings.LowBatteryFunction);
            Lock.SelectedExternalInputFunction = Lock.ExternalInputFunctions.First(p => (byte)p.Key == ApplicationSettings.ExternalInputFunction);
            Lock.SelectedExternalOutputFunction = Lock.ExternalOutputFunctions.First(p => (byte)p.Key == ApplicationSettings.ExternalOutputFunction);
            Lock.AlarmReactionTime = ApplicationSettings.AlarmReactionTime;
            Lock.SelectedAlarmResetFunction = Lock.AlarmResetFunctions.First(p => (byte)p.Key == ApplicationSettings.AlarmResetFunction);
            // see Settings.Designer.cs
            Lock.Parameter6 = string.IsNullOrEmpty(ApplicationSettings.Parameter6) ? null : ApplicationSettings.Parameter6;
            Lock.Parameter7 = string.IsNullOrEmpty(ApplicationSettings.Parameter7) ? null : ApplicationSettings.Parameter7;
            Lock.Parameter8 = string.IsNullOrEmpty(ApplicationSettings.Parameter8) ? null : ApplicationSettings.Parameter8;
            Lock.Parameter9 = string.IsNullOrEmpty(ApplicationSettings.Parameter9) ? null : ApplicationSettings.Parameter9;
            Lock.Parameter10 = string.IsNullOrEmpty(ApplicationSettings.Parameter10) ? null : ApplicationSettings.Parameter10;
            // These go through the property setters below, so the text is validated and the parsed
            // copies are updated.
            BatteryLowLimit = ApplicationSettings.BatteryLowLimit;
            BatteryEmptyLimit = ApplicationSettings.BatteryEmptyLimit;
            IsDecimalModeEnabled = ApplicationSettings.IsDecimalModeEnabled;
            MaxPermissionsPerLock = ApplicationSettings.MaxPermissionsPerLock;
        }
        /// <summary>
        /// Reverse of CopySettingsToModel, plus the language, which only this direction writes.
        /// </summary>
        private void CopySettingsFromModel()
        {
            // Any type other than LEGIC_V02 is stored as 1.
            if (Lock.SelectedDeviceType.Key == EDeviceType.LEGIC_V02)
                ApplicationSettings.DeviceType = 2;
            else
                ApplicationSettings.DeviceType = 1;
            ApplicationSettings.Uid = Lock.Uid;
            ApplicationSettings.Name = Lock.Name;
            ApplicationSettings.DeviceNumber = Lock.DeviceNumber;
            ApplicationSettings.EngineRunningDirection = Lock.EngineRunningDirection;
            ApplicationSettings.EngineRunningTime = Lock.EngineRunningTime;
            ApplicationSettings.Variant = Lock.Variant;
            ApplicationSettings.RelayTime = Lock.RelayTime;
            ApplicationSettings.Password = Lock.Password;
            ApplicationSettings.IsReadLogsEnabled = Lock.StatusField.WriteLog;
            // Option keys are narrowed to byte for storage and compared again as numbers when
            // loaded.
            ApplicationSettings.AutomaticOpeningFunction = (byte)Lock.SelectedAutomaticOpeningFunction.Key;
            ApplicationSettings.AutomaticOpeningTime = Lock.AutomaticOpeningTime;
            ApplicationSettings.AutomaticOpeningDelay = Lock.AutomaticOpeningDelay;
            ApplicationSettings.ActivateOfficeFunction = Lock.ActivateOfficeFunction;
            ApplicationSettings.ActivateSound = Lock.ActivateSound;
            ApplicationSettings.LowBatteryFunction = (byte)Lock.SelectedLowBatteryFunction.Key;
            ApplicationSettings.ExternalInputFunction = (byte)Lock.SelectedExternalInputFunction.Key;
            ApplicationSettings.ExternalOutputFunction = (byte)Lock.SelectedExternalOutputFunction.Key;
            ApplicationSettings.AlarmReactionTime = Lock.AlarmReactionTime;
            ApplicationSettings.AlarmResetFunction = (byte)Lock.SelectedAlarmResetFunction.Key;
            // see Settings.Designer.cs
            ApplicationSettings.Parameter6 = string.IsNullOrEmpty(Lock.Parameter6) ? "" : Lock.Parameter6;
            ApplicationSettings.Parameter7 = string.IsNullOrEmpty(Lock.Parameter7) ? "" : Lock.Parameter7;
            ApplicationSettings.Parameter8 = string.IsNullOrEmpty(Lock.Parameter8) ? "" : Lock.Parameter8;
            ApplicationSettings.Parameter9 = string.IsNullOrEmpty(Lock.Parameter9) ? "" : Lock.Parameter9;
            ApplicationSettings.Parameter10 = string.IsNullOrEmpty(Lock.Parameter10) ? "" : Lock.Parameter10;
            ApplicationSettings.Culture = SelectedLanguage.Key;
            // The raw text is stored, not the parsed value; Save can only run when these parse,
            // because a parse failure sets an error that disables SaveSettings.
            ApplicationSettings.BatteryLowLimit = BatteryLowLimit;
            ApplicationSettings.BatteryEmptyLimit = BatteryEmptyLimit;
            ApplicationSettings.IsDecimalModeEnabled = IsDecimalModeEnabled;
            ApplicationSettings.MaxPermissionsPerLock = MaxPermissionsPerLock;
        }
        public Settings ApplicationSettings { get; private set; }
        /// <summary>
        /// Private, so Instance is the only way to obtain the model.
        /// </summary>
        private SettingsViewModel()
        {
            ApplicationSettings = Settings.Default;
            // Clearing the flag after Upgrade keeps later starts from repeating it, once the
            // settings are saved.
            if (ApplicationSettings.UpgradeRequired)
            {
                ApplicationSettings.Upgrade();
                ApplicationSettings.UpgradeRequired = false;
            }
            SaveSettings = new DelegateCommand(() => { return !HasErrors && !Lock.HasErrors; }, () => DoSaveSettings());
            ReloadSettings = new DelegateCommand(() => DoReloadSettings());
            ResetSettings = new DelegateCommand(() => DoResetSettings());
            Languages = new Dictionary<string, string>();
            Languages["en"] = "English";
            Languages["de"] = "German";

            try //try to use the saved language setting; if that fails, fall back to English
            {
                // First throws when the saved culture is not a key in Languages, for example "fr",
                // and the catch then picks "en".
                SelectedLanguage = Languages.First(pair => pair.Key == ApplicationSettings.Culture);
            }
            catch
            {
                SelectedLanguage = Languages.First(pair => pair.Key == "en");
            }
            ErrorsChanged += OnErrorsChanged;
            ushort devnr;
            // In Freelocker builds, a stored device number that parses to 0, such as "0" or "00",
            // is replaced by "1" and saved at once; non-numeric text is left unchanged.
            if (App.CompileMode == AppCompileMode.Freelocker && ushort.TryParse(ApplicationSettings.DeviceNumber, out devnr) && devnr == 0)
            {
                ApplicationSettings.DeviceNumber = (1).ToString();
                ApplicationSettings.Save();
            }
        }
        //should be called after the application's culture has inited
        public void InitializeAfterCultureDetermination()
        {
            // Lock is created here rather than in the constructor, and its error changes are wired
            // to the save command before the first copy.
            Lock = new LockViewModel();
            Lock.ErrorsChanged += OnErrorsChanged;
            CopySettingsToModel();
        }
        /// <summary>
        /// Raised for errors on this model and on Lock; it makes the save command re-evaluate
        /// whether it can run.
        /// </summary>
        private void OnErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            (SaveSettings as DelegateCommand).OnCanExecuteChanged();
        }

        public LockViewModel Lock { get; private set; }
        public Dictionary<string, string> Languages { get; private set; }
        public KeyValuePair<string, string> SelectedLanguage { get; set; }
        /// <summary>
        /// Refreshes Lock and the fields here from the stored settings without closing; Lock must
        /// already exist.
        /// </summary>
        public void Initialize()
        {
            CopySettingsToModel();
        }
        private string BackingFieldBatteryLowLimit;
        /// <summary>
        /// The text keeps whatever was typed, valid or not. Only a value that parses as uint
        /// updates BatteryLowLimitParsed, so a bad entry such as "-1" or "" leaves the last good
        /// number there and sets an error.
        /// </summary>
        public string BatteryLowLimit
        {
            get
            {
                return BackingFieldBatteryLowLimit;
            }
            set
            {
                // Unchanged text does nothing: there is no validation and no change notification.
                if (BackingFieldBatteryLowLimit != value)
                {
                    BackingFieldBatteryLowLimit = value;
                    uint v;
                    if (!uint.TryParse(value, out v))
                    {
                        SetPropertyError(Properties.Resources.InvalidUint, "BatteryLowLimit");
                    }
                    else
                    {
                        ClearPropertyErrors("BatteryLowLimit");
                        BatteryLowLimitParsed = v;
                    }
                    OnPropertyChanged("BatteryLowLimit");
                }
            }
        }
        public uint BatteryLowLimitParsed { get; private set; }
        private string BackingFieldBatteryEmptyLimit;
        public string BatteryEmptyLimit
        {
            get
            {
                return BackingFieldBatteryEmptyLimit;
            }
            set
            {
                if (BackingFieldBatteryEmptyLimit != value)
                {
                    BackingFieldBatteryEmptyLimit = value;
                    uint v;
                    if (!uint.TryParse(value, out v))
                    {
                        SetPropertyError(Properties.Resources.InvalidUint, "BatteryEmptyLimit");
                    }
                    else
                    {
                        ClearPropertyErrors("BatteryEmptyLimit");
                        BatteryEmptyLimitParsed = v;
                    }
                    OnPropertyChanged("BatteryEmptyLimit");
                }
            }
        }
        public uint BatteryEmptyLimitParsed { get; private set; }
        private string BackingFieldMaxPermissionsPerLock;
        public string MaxPermissionsPerLock
        {
            get
            {
                return BackingFieldMaxPermissionsPerLock;
            }
            set
            {
                if (BackingFieldMaxPermissionsPerLock != value)
                {
                    BackingFieldMaxPermissionsPerLock = value;
                    int v;
                    // Parsed as int with a lower bound, so 0 up to int.MaxValue pass, while "-5"
                    // fails with the same message the unsigned fields use.
                    if (!int.TryParse(value, out v) || v < 0)
                    {
                        SetPropertyError(Properties.Resources.InvalidUint, "MaxPermissionsPerLock");
                    }
                    else
                    {
                        ClearPropertyErrors("MaxPermissionsPerLock");
                        MaxPermissionsPerLockParsed = v;
                    }
                    OnPropertyChanged("MaxPermissionsPerLock");
                }
            }
        }
        public int MaxPermissionsPerLockParsed { get; private set; }
        private bool BackingFieldIsDecimalModeEnabled;
        public bool IsDecimalModeEnabled
        {
            get
            {
                return BackingFieldIsDecimalModeEnabled;
            }
            set
            {
                if (BackingFieldIsDecimalModeEnabled != value)
                {
                    BackingFieldIsDecimalModeEnabled = value;
                    OnPropertyChanged("IsDecimalModeEnabled");
                }
            }
        }
        //toolbox
        private static SettingsViewModel BackingFieldInstance;
        /// <summary>
        /// Created on first read; the constructor runs at that point, before
        /// InitializeAfterCultureDetermination.
        /// </summary>
        public static SettingsViewModel Instance
        {
            get
            {
                if (BackingFieldInstance == null) BackingFieldInstance = new SettingsViewModel();
                return BackingFieldInstance;
            }
        }
    }
}
