/*
 * One lock of the installation, and the template lock of the settings screen. Its data is one
 * row of the Lock table; numbers the user types are kept as text and must parse as whole numbers.
 * Each function list pairs an enum value with its caption. Permissions holds the linked
 * permissions, which MainViewModel loads.
 */
using MobileNfcReader.Gui.Models;
using MobileNfcReader.Gui.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MobileNfcReader.Gui.ViewModels
{
    /// <summary>
    /// Holds one lock as bindable properties, and each setter checks its value and raises the
    /// change notice. GetData and SetData turn the lock into a dictionary keyed by column names and
    /// back. StatusField and Permissions are created once and keep the same objects for the life of
    /// the lock.
    /// </summary>
    internal class LockViewModel : ViewModel, IDatastoreObject
    {
        #region Status Field

        /// <summary>
        /// The lock's status byte; bit 0 tells the lock to write a log.
        /// </summary>
        internal class LockStatusField : ViewModel
        {
            /// <summary>
            /// Starts at 0, so a new lock has every status bit clear and WriteLog is false.
            /// </summary>
            private byte BackingFieldValue;
            public byte Value
            {
                get { return BackingFieldValue; }
                set
                {
                    // An equal value returns before any notice. A changed value raises notices for
                    // both Value and WriteLog, because WriteLog is read from the same byte.
                    if (BackingFieldValue == value) return;
                    BackingFieldValue = value;
                    OnPropertyChanged(nameof(Value));
                    OnPropertyChanged(nameof(WriteLog));
                }
            }

            public bool WriteLog
            {
                // Tests bit 0 alone. For example, Value 0x05 gives true and 0x04 gives false.
                get { return (Value & 0x01) != 0; }
                // OR with 0x01 sets bit 0 and AND with 0xFE clears it, so the other seven bits
                // keep their state. For example, 0x05 set to false becomes 0x04. Going through
                // Value raises both notices.
                set { Value = (byte)(value ? (Value | 0x01) : (Value & 0xFE)); }
            }
        }

        #endregion

        #region Option Lists

        /// <summary>
        /// Pairs each device type with its caption. SelectDeviceType and SetData look entries up by
        /// key with First, so a type missing from this list throws InvalidOperationException there.
        /// </summary>
        public static readonly IReadOnlyList<KeyValuePair<EDeviceType, string>> DeviceTypeList = new[]
        {
            new KeyValuePair<EDeviceType, string>(EDeviceType.LEGIC_V01, Resources.DeviceTypeLegicV01),
            new KeyValuePair<EDeviceType, string>(EDeviceType.LEGIC_V02, Resources.DeviceTypeLegicV02),
            new KeyValuePair<EDeviceType, string>(EDeviceType.UNKNOWN, Resources.DeviceTypeUnknown)
        };

        /// <summary>
        /// The first entry is the constructor's default. SetData matches a stored number against
        /// the keys cast to int.
        /// </summary>
        public static readonly IReadOnlyList<KeyValuePair<AutomaticOpeningFunction, string>> AutomaticOpeningFunctionList = new[]
        {
            new KeyValuePair<AutomaticOpeningFunction, string>(AutomaticOpeningFunction.AutomaticOpeningDisabled, Resources.AutomaticOpeningDisabled),
            new KeyValuePair<AutomaticOpeningFunction, string>(AutomaticOpeningFunction.AutomaticOpeningAfterDelay, Resources.AutomaticOpeningAfterDelay),
            new KeyValuePair<AutomaticOpeningFunction, string>(AutomaticOpeningFunction.AutomaticOpeningOnTime, Resources.AutomaticOpeningOnTime)
        };

        /// <summary>
        /// The first entry, NoProtection, is the constructor's default. SetData matches the stored
        /// number as an int.
        /// </summary>
        public static readonly IReadOnlyList<KeyValuePair<LowBatteryFunction, string>> LowBatteryFunctionList = new[]
        {
            new KeyValuePair<LowBatteryFunction, string>(LowBatteryFunction.NoProtection, Resources.LowBatteryNoProtection),
            new KeyValuePair<LowBatteryFunction, string>(LowBatteryFunction.NoProtectionWithSignal, Resources.LowBatteryNoProtectionWithSignal),
            new KeyValuePair<LowBatteryFunction, string>(LowBatteryFunction.HalfProtection, Resources.LowBatteryHalfProtection),
            new KeyValuePair<LowBatteryFunction, string>(LowBatteryFunction.FullProtection, Resources.LowBatteryFullProtection)
        };

        /// <summary>
        /// The first entry is the default. GetData and SetData write and read these keys cast to
        /// byte, not int.
        /// </summary>
        public static readonly IReadOnlyList<KeyValuePair<ExternalInputFunction, string>> ExternalInputFunctionList = new[]
        {
            new KeyValuePair<ExternalInputFunction, string>(ExternalInputFunction.None, Resources.ExternalInputNone),
            new KeyValuePair<ExternalInputFunction, string>(ExternalInputFunction.Open, Resources.ExternalInputOpen),
            new KeyValuePair<ExternalInputFunction, string>(ExternalInputFunction.Alarm, Resources.ExternalInputAlarm)
        };

        /// <summary>
        /// The first entry is the default. Like the input list, its keys are stored as byte values.
        /// </summary>
        public static readonly IReadOnlyList<KeyValuePair<ExternalOutputFunction, string>> ExternalOutputFunctionList = new[]
        {
            new KeyValuePair<ExternalOutputFunction, string>(ExternalOutputFunction.None, Resources.ExternalOutputNone),
            new KeyValuePair<ExternalOutputFunction, string>(ExternalOutputFunction.Open, Resources.ExternalOutputOpen),
            new KeyValuePair<ExternalOutputFunction, string>(ExternalOutputFunction.Alarm, Resources.ExternalOutputAlarm),
            new KeyValuePair<ExternalOutputFunction, string>(ExternalOutputFunction.LowBatt, Resources.ExternalOutputLowBatt)
        };

        /// <summary>
        /// The first entry is the default. Its keys are stored as byte values.
        /// </summary>
        public static readonly IReadOnlyList<KeyValuePair<AlarmResetFunction, string>> AlarmResetFunctionList = new[]
        {
            new KeyValuePair<AlarmResetFunction, string>(AlarmResetFunction.Auto, Resources.AlarmResetAuto),
            new KeyValuePair<AlarmResetFunction, string>(AlarmResetFunction.Nmt, Resources.AlarmResetNmt),
            new KeyValuePair<AlarmResetFunction, string>(AlarmResetFunction.NmtOrUser, Resources.AlarmResetNmtOrUser)
        };

        /// <summary>
        /// The instance properties hand back the shared static arrays so a binding on a lock can
        /// reach them. Every lock shares the same lists, and selected pairs are the very entries in
        /// them.
        /// </summary>
        public IReadOnlyList<KeyValuePair<EDeviceType, string>> DeviceTypes { get { return DeviceTypeList; } }
        public IReadOnlyList<KeyValuePair<AutomaticOpeningFunction, string>> AutomaticOpeningFunctions { get { return AutomaticOpeningFunctionList; } }
        public IReadOnlyList<KeyValuePair<LowBatteryFunction, string>> LowBatteryFunctions { get { return LowBatteryFunctionList; } }
        public IReadOnlyList<KeyValuePair<ExternalInputFunction, string>> ExternalInputFunctions { get { return ExternalInputFunctionList; } }
        public IReadOnlyList<KeyValuePair<ExternalOutputFunction, string>> ExternalOutputFunctions { get { return ExternalOutputFunctionList; } }
        public IReadOnlyList<KeyValuePair<AlarmResetFunction, string>> AlarmResetFunctions { get { return AlarmResetFunctionList; } }

        #endregion

        #region Constructor

        /// <summary>
        /// The defaults go through the setters, so each field's validation runs and its error state
        /// is cleared from the start. The numeric defaults are all "0", and the ten zero digits of
        /// Uid pass the UID check. StatusField and Permissions are created first, because nothing
        /// later replaces them.
        /// </summary>
        public LockViewModel()
        {
            StatusField = new LockStatusField();
            Permissions = new SmartObservableCollection<PermissionViewModel>();

            Uid = "0000000000";
            Name = Resources.NewLock;
            DeviceNumber = "0";
            EngineRunningDirection = "0";
            EngineRunningTime = "0";
            Variant = "0";
            RelayTime = "0";
            Password = "0";
            AutomaticOpeningTime = "0";
            AutomaticOpeningDelay = "0";
            AlarmReactionTime = "0";
            // Each selection is an entry taken from its list, so the combo boxes show it as
            // chosen. For the function lists that is always index 0.
            SelectDeviceType(EDeviceType.LEGIC_V01);
            SelectedAutomaticOpeningFunction = AutomaticOpeningFunctionList[0];
            SelectedLowBatteryFunction = LowBatteryFunctionList[0];
            SelectedExternalInputFunction = ExternalInputFunctionList[0];
            SelectedExternalOutputFunction = ExternalOutputFunctionList[0];
            SelectedAlarmResetFunction = AlarmResetFunctionList[0];
        }

        #endregion

        #region Properties

        /// <summary>
        /// The row key as the datastore gives it. GetData does not include it.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// SetData changes StatusField.Value in place rather than swapping the object, so bindings
        /// to StatusField.WriteLog keep their source.
        /// </summary>
        public LockStatusField StatusField { get; private set; }

        /// <summary>
        /// Starts empty. MainViewModel.InitializeAsync fills it with Reset from the datastore's
        /// links, and GetData never writes it.
        /// </summary>
        public SmartObservableCollection<PermissionViewModel> Permissions { get; private set; }

        private bool BackingFieldIsSelected;
        /// <summary>
        /// Selection state for the UI only, and it is not saved. MainViewModel.SelectedLock returns
        /// the first lock whose flag is true.
        /// </summary>
        public bool IsSelected
        {
            get { return BackingFieldIsSelected; }
            set
            {
                if (BackingFieldIsSelected == value) return;
                BackingFieldIsSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        private string BackingFieldUid;
        public string Uid
        {
            get { return BackingFieldUid; }
            set
            {
                // An unchanged value returns at once, so it is neither checked again nor
                // announced.
                if (BackingFieldUid == value) return;
                BackingFieldUid = value;

                // A valid UID is exactly ten characters and each of them passes IsHexDigit. For
                // example, "00A1B2C3D4" is valid, while a nine-character string or null sets the
                // error. The value is stored even when invalid, so the typed text stays visible.
                if (value == null || value.Length != 10 || !value.All(AdditionalCharFunctions.IsHexDigit))
                {
                    SetPropertyError(Resources.InvalidLockUid, nameof(Uid));
                }
                else
                {
                    ClearPropertyErrors(nameof(Uid));
                }

                OnPropertyChanged(nameof(Uid));
            }
        }

        private string BackingFieldName;
        public string Name
        {
            get { return BackingFieldName; }
            set
            {
                if (BackingFieldName == value) return;
                BackingFieldName = value;

                // The checks run in order and the first that matches sets the error. Null is
                // tested first, so Contains is never called on null. Then a semicolon is rejected,
                // then more than 30 characters.
                if (value == null)
                {
                    SetPropertyError(Resources.ErrorMustNotBeEmpty, nameof(Name));
                }
                else if (value.Contains(';'))
                {
                    SetPropertyError(Resources.ErrorMustNotContainSemicolon, nameof(Name));
                }
                else if (value.Length > 30)
                {
                    // The limit 30 is formatted into the message, so the text matches the check
                    // above.
                    SetPropertyError(string.Format(Resources.InvalidLockName, 30), nameof(Name));
                }
                else
                {
                    ClearPropertyErrors(nameof(Name));
                }

                OnPropertyChanged(nameof(Name));
            }
        }

        private string BackingFieldDeviceNumber;
        /// <summary>
        /// The nine required numbers pass false for isOptional, so null is an error for them. Each
        /// one stores the typed text even when it does not parse.
        /// </summary>
        public string DeviceNumber { get { return BackingFieldDeviceNumber; } set { SetNumber(ref BackingFieldDeviceNumber, value, false, nameof(DeviceNumber)); } }

        private string BackingFieldEngineRunningDirection;
        public string EngineRunningDirection { get { return BackingFieldEngineRunningDirection; } set { SetNumber(ref BackingFieldEngineRunningDirection, value, false, nameof(EngineRunningDirection)); } }

        private string BackingFieldEngineRunningTime;
        public string EngineRunningTime { get { return BackingFieldEngineRunningTime; } set { SetNumber(ref BackingFieldEngineRunningTime, value, false, nameof(EngineRunningTime)); } }

        private string BackingFieldVariant;
        public string Variant { get { return BackingFieldVariant; } set { SetNumber(ref BackingFieldVariant, value, false, nameof(Variant)); } }

        private string BackingFieldRelayTime;
        public string RelayTime { get { return BackingFieldRelayTime; } set { SetNumber(ref BackingFieldRelayTime, value, false, nameof(RelayTime)); } }

        private string BackingFieldPassword;
        public string Password { get { return BackingFieldPassword; } set { SetNumber(ref BackingFieldPassword, value, false, nameof(Password)); } }

        private string BackingFieldAutomaticOpeningTime;
        public string AutomaticOpeningTime { get { return BackingFieldAutomaticOpeningTime; } set { SetNumber(ref BackingFieldAutomaticOpeningTime, value, false, nameof(AutomaticOpeningTime)); } }

        private string BackingFieldAutomaticOpeningDelay;
        public string AutomaticOpeningDelay { get { return BackingFieldAutomaticOpeningDelay; } set { SetNumber(ref BackingFieldAutomaticOpeningDelay, value, false, nameof(AutomaticOpeningDelay)); } }

        private string BackingFieldAlarmReactionTime;
        public string AlarmReactionTime { get { return BackingFieldAlarmReactionTime; } set { SetNumber(ref BackingFieldAlarmReactionTime, value, false, nameof(AlarmReactionTime)); } }

        // Parameter6 to Parameter10 are null while not set.
        private string BackingFieldParameter6;
        /// <summary>
        /// Passing true lets null clear the error. An empty string still fails to parse, which is
        /// why SetData turns "" into null for these.
        /// </summary>
        public string Parameter6 { get { return BackingFieldParameter6; } set { SetNumber(ref BackingFieldParameter6, value, true, nameof(Parameter6)); } }

        private string BackingFieldParameter7;
        public string Parameter7 { get { return BackingFieldParameter7; } set { SetNumber(ref BackingFieldParameter7, value, true, nameof(Parameter7)); } }

        private string BackingFieldParameter8;
        public string Parameter8 { get { return BackingFieldParameter8; } set { SetNumber(ref BackingFieldParameter8, value, true, nameof(Parameter8)); } }

        private string BackingFieldParameter9;
        public string Parameter9 { get { return BackingFieldParameter9; } set { SetNumber(ref BackingFieldParameter9, value, true, nameof(Parameter9)); } }

        private string BackingFieldParameter10;
        public string Parameter10 { get { return BackingFieldParameter10; } set { SetNumber(ref BackingFieldParameter10, value, true, nameof(Parameter10)); } }

        private bool BackingFieldActivateOfficeFunction;
        /// <summary>
        /// No validation. GetData writes it as "True" or "False", and bool.Parse in SetData reads
        /// that back.
        /// </summary>
        public bool ActivateOfficeFunction
        {
            get { return BackingFieldActivateOfficeFunction; }
            set
            {
                if (BackingFieldActivateOfficeFunction == value) return;
                BackingFieldActivateOfficeFunction = value;
                OnPropertyChanged(nameof(ActivateOfficeFunction));
            }
        }

        private bool BackingFieldActivateSound;
        /// <summary>
        /// Stored and read back in the same way as ActivateOfficeFunction.
        /// </summary>
        public bool ActivateSound
        {
            get { return BackingFieldActivateSound; }
            set
            {
                if (BackingFieldActivateSound == value) return;
                BackingFieldActivateSound = value;
                OnPropertyChanged(nameof(ActivateSound));
            }
        }

        private KeyValuePair<EDeviceType, string> BackingFieldSelectedDeviceType;
        public KeyValuePair<EDeviceType, string> SelectedDeviceType
        {
            get { return BackingFieldSelectedDeviceType; }
            set
            {
                // There is no equality check here, so every assignment raises the notice, even for
                // the same pair. The same holds for the other Selected setters.
                BackingFieldSelectedDeviceType = value;
                OnPropertyChanged(nameof(SelectedDeviceType));
            }
        }

        public void SelectDeviceType(EDeviceType deviceType)
        {
            // Takes the pair from DeviceTypeList so the caption comes with the key. A type that is
            // not listed makes First throw InvalidOperationException.
            SelectedDeviceType = DeviceTypeList.First(p => p.Key == deviceType);
        }

        private KeyValuePair<AutomaticOpeningFunction, string> BackingFieldSelectedAutomaticOpeningFunction;
        public KeyValuePair<AutomaticOpeningFunction, string> SelectedAutomaticOpeningFunction
        {
            get { return BackingFieldSelectedAutomaticOpeningFunction; }
            set
            {
                BackingFieldSelectedAutomaticOpeningFunction = value;
                OnPropertyChanged(nameof(SelectedAutomaticOpeningFunction));
            }
        }

        private KeyValuePair<LowBatteryFunction, string> BackingFieldSelectedLowBatteryFunction;
        public KeyValuePair<LowBatteryFunction, string> SelectedLowBatteryFunction
        {
            get { return BackingFieldSelectedLowBatteryFunction; }
            set
            {
                BackingFieldSelectedLowBatteryFunction = value;
                OnPropertyChanged(nameof(SelectedLowBatteryFunction));
            }
        }

        private KeyValuePair<ExternalInputFunction, string> BackingFieldSelectedExternalInputFunction;
        public KeyValuePair<ExternalInputFunction, string> SelectedExternalInputFunction
        {
            get { return BackingFieldSelectedExternalInputFunction; }
            set
            {
                BackingFieldSelectedExternalInputFunction = value;
                OnPropertyChanged(nameof(SelectedExternalInputFunction));
            }
        }

        private KeyValuePair<ExternalOutputFunction, string> BackingFieldSelectedExternalOutputFunction;
        public KeyValuePair<ExternalOutputFunction, string> SelectedExternalOutputFunction
        {
            get { return BackingFieldSelectedExternalOutputFunction; }
            set
            {
                BackingFieldSelectedExternalOutputFunction = value;
                OnPropertyChanged(nameof(SelectedExternalOutputFunction));
            }
        }

        private KeyValuePair<AlarmResetFunction, string> BackingFieldSelectedAlarmResetFunction;
        public KeyValuePair<AlarmResetFunction, string> SelectedAlarmResetFunction
        {
            get { return BackingFieldSelectedAlarmResetFunction; }
            set
            {
                BackingFieldSelectedAlarmResetFunction = value;
                OnPropertyChanged(nameof(SelectedAlarmResetFunction));
            }
        }

        #endregion

        #region Battery

        private uint? BackingFieldBatteryVoltage;
        /// <summary>
        /// The newest battery voltage in mV that the lock logged; null before any log was read.
        /// </summary>
        public uint? BatteryVoltage
        {
            get { return BackingFieldBatteryVoltage; }
            // An unchanged value returns early. A change also calls InvalidateBatteryState, since
            // both battery flags derive from this value.
            set
            {
                if (BackingFieldBatteryVoltage == value) return;
                BackingFieldBatteryVoltage = value;
                OnPropertyChanged(nameof(BatteryVoltage));
                InvalidateBatteryState();
            }
        }

        public bool IsBatteryEmpty
        {
            // Null counts as not empty. For example, with an empty limit of 2000 mV, a reading of
            // 1900 or 2000 gives true and 2001 gives false.
            get { return BatteryVoltage.HasValue && BatteryVoltage.Value <= SettingsViewModel.Instance.BatteryEmptyLimitParsed; }
        }

        public bool IsBatteryLow
        {
            // Excluding the empty case means at most one flag is true. With limits of 2000 and
            // 2400 mV, 2300 is low, 1900 is empty only, and 2500 is neither.
            get { return BatteryVoltage.HasValue && !IsBatteryEmpty && BatteryVoltage.Value <= SettingsViewModel.Instance.BatteryLowLimitParsed; }
        }

        /// <summary>
        /// The flags are computed on each read from the SettingsViewModel limits, which this class
        /// does not watch. These notices make bindings read them again.
        /// MainViewModel.InvalidateBatteryIcons calls this on every lock.
        /// </summary>
        public void InvalidateBatteryState()
        {
            OnPropertyChanged(nameof(IsBatteryLow));
            OnPropertyChanged(nameof(IsBatteryEmpty));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets a typed number: it must parse as a whole number of 0 or more. An optional one may
        /// also be null.
        /// </summary>
        private void SetNumber(ref string backingField, string value, bool isOptional, string propertyName)
        {
            // An equal value returns before any check or notice. A new value is stored even when
            // it fails, so the field keeps what the user typed.
            if (backingField == value) return;
            backingField = value;

            uint number;
            // With NumberStyles.None only plain digits parse: "42" passes, while " 42", "+5",
            // "-1", "4,2" and "" fail. "4294967296" fails because it overflows uint. Null passes
            // only for an optional field.
            if ((value == null && isOptional) || uint.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out number))
            {
                ClearPropertyErrors(propertyName);
            }
            else
            {
                SetPropertyError(Resources.InvalidUint, propertyName);
            }

            OnPropertyChanged(propertyName);
        }

        #endregion

        #region IDatastoreObject Methods

        /// <summary>
        /// The table whose rows this object reads and writes. It is reachable only through the
        /// interface.
        /// </summary>
        string IDatastoreObject.Table => "Lock";

        /// <summary>
        /// Keys are the Lock column names. Numeric fields go out as the stored text, and null
        /// parameters stay null. Enum selections go out as numbers, as int for three of them and as
        /// byte for the others. Booleans are "True" or "False", and StatusField 0x01 becomes "1".
        /// BatteryVoltage is null when none was logged.
        /// </summary>
        public IReadOnlyDictionary<string, string> GetData()
        {
            return new Dictionary<string, string>
            {
                { nameof(Uid), Uid },
                { nameof(Name), Name },
                { "DeviceType", ((int)SelectedDeviceType.Key).ToString(CultureInfo.InvariantCulture) },
                { nameof(DeviceNumber), DeviceNumber },
                { nameof(EngineRunningDirection), EngineRunningDirection },
                { nameof(EngineRunningTime), EngineRunningTime },
                { nameof(Variant), Variant },
                { nameof(RelayTime), RelayTime },
                { nameof(Password), Password },
                { nameof(StatusField), StatusField.Value.ToString(CultureInfo.InvariantCulture) },
                { "AutomaticOpeningFunction", ((int)SelectedAutomaticOpeningFunction.Key).ToString(CultureInfo.InvariantCulture) },
                { nameof(AutomaticOpeningTime), AutomaticOpeningTime },
                { nameof(AutomaticOpeningDelay), AutomaticOpeningDelay },
                { nameof(ActivateOfficeFunction), ActivateOfficeFunction.ToString(CultureInfo.InvariantCulture) },
                { nameof(ActivateSound), ActivateSound.ToString(CultureInfo.InvariantCulture) },
                { "LowBatteryFunction", ((int)SelectedLowBatteryFunction.Key).ToString(CultureInfo.InvariantCulture) },
                { "ExternalInputFunction", ((byte)SelectedExternalInputFunction.Key).ToString(CultureInfo.InvariantCulture) },
                { "ExternalOutputFunction", ((byte)SelectedExternalOutputFunction.Key).ToString(CultureInfo.InvariantCulture) },
                { nameof(AlarmReactionTime), AlarmReactionTime },
                { "AlarmResetFunction", ((byte)SelectedAlarmResetFunction.Key).ToString(CultureInfo.InvariantCulture) },
                { nameof(Parameter6), Parameter6 },
                { nameof(Parameter7), Parameter7 },
                { nameof(Parameter8), Parameter8 },
                { nameof(Parameter9), Parameter9 },
                { nameof(Parameter10), Parameter10 },
                { nameof(BatteryVoltage), BatteryVoltage.HasValue ? BatteryVoltage.Value.ToString(CultureInfo.InvariantCulture) : null }
            };
        }

        /// <summary>
        /// Only keys present in the dictionary change a property, and a missing key keeps the
        /// current value. Every value goes through a setter, so validation and notices run as for
        /// typed input. Permissions is left alone.
        /// </summary>
        public void SetData(IReadOnlyDictionary<string, string> data)
        {
            string value;
            if (data.TryGetValue(nameof(Uid), out value)) Uid = value;
            if (data.TryGetValue(nameof(Name), out value)) Name = value;
            // int.Parse throws on text that is not a number. The cast accepts any int, but
            // SelectDeviceType then throws if that type is not listed.
            if (data.TryGetValue("DeviceType", out value)) SelectDeviceType((EDeviceType)int.Parse(value, CultureInfo.InvariantCulture));
            if (data.TryGetValue(nameof(DeviceNumber), out value)) DeviceNumber = value;
            if (data.TryGetValue(nameof(EngineRunningDirection), out value)) EngineRunningDirection = value;
            if (data.TryGetValue(nameof(EngineRunningTime), out value)) EngineRunningTime = value;
            if (data.TryGetValue(nameof(Variant), out value)) Variant = value;
            if (data.TryGetValue(nameof(RelayTime), out value)) RelayTime = value;
            if (data.TryGetValue(nameof(Password), out value)) Password = value;
            // byte.Parse throws OverflowException above 255 and FormatException on other text. The
            // new byte goes through Value, so WriteLog updates.
            if (data.TryGetValue(nameof(StatusField), out value)) StatusField.Value = byte.Parse(value, CultureInfo.InvariantCulture);
            // The stored number is compared with each key cast to int, and a number with no match
            // makes First throw.
            if (data.TryGetValue("AutomaticOpeningFunction", out value)) SelectedAutomaticOpeningFunction = AutomaticOpeningFunctionList.First(p => (int)p.Key == int.Parse(value, CultureInfo.InvariantCulture));
            if (data.TryGetValue(nameof(AutomaticOpeningTime), out value)) AutomaticOpeningTime = value;
            if (data.TryGetValue(nameof(AutomaticOpeningDelay), out value)) AutomaticOpeningDelay = value;
            // bool.Parse accepts "True" or "False" in any letter case, which is what GetData
            // writes.
            if (data.TryGetValue(nameof(ActivateOfficeFunction), out value)) ActivateOfficeFunction = bool.Parse(value);
            if (data.TryGetValue(nameof(ActivateSound), out value)) ActivateSound = bool.Parse(value);
            if (data.TryGetValue("LowBatteryFunction", out value)) SelectedLowBatteryFunction = LowBatteryFunctionList.First(p => (int)p.Key == int.Parse(value, CultureInfo.InvariantCulture));
            // These compare as byte, matching how GetData writes these keys. A number above 255
            // throws.
            if (data.TryGetValue("ExternalInputFunction", out value)) SelectedExternalInputFunction = ExternalInputFunctionList.First(p => (byte)p.Key == byte.Parse(value, CultureInfo.InvariantCulture));
            if (data.TryGetValue("ExternalOutputFunction", out value)) SelectedExternalOutputFunction = ExternalOutputFunctionList.First(p => (byte)p.Key == byte.Parse(value, CultureInfo.InvariantCulture));
            if (data.TryGetValue(nameof(AlarmReactionTime), out value)) AlarmReactionTime = value;
            if (data.TryGetValue("AlarmResetFunction", out value)) SelectedAlarmResetFunction = AlarmResetFunctionList.First(p => (byte)p.Key == byte.Parse(value, CultureInfo.InvariantCulture));
            // An empty cell becomes null, so the optional check in SetNumber clears the error
            // instead of reporting "" as invalid.
            if (data.TryGetValue(nameof(Parameter6), out value)) Parameter6 = string.IsNullOrEmpty(value) ? null : value;
            if (data.TryGetValue(nameof(Parameter7), out value)) Parameter7 = string.IsNullOrEmpty(value) ? null : value;
            if (data.TryGetValue(nameof(Parameter8), out value)) Parameter8 = string.IsNullOrEmpty(value) ? null : value;
            if (data.TryGetValue(nameof(Parameter9), out value)) Parameter9 = string.IsNullOrEmpty(value) ? null : value;
            if (data.TryGetValue(nameof(Parameter10), out value)) Parameter10 = string.IsNullOrEmpty(value) ? null : value;
            // Empty or null gives no reading. Otherwise uint.Parse runs, and the setter refreshes
            // the battery flags.
            if (data.TryGetValue(nameof(BatteryVoltage), out value)) BatteryVoltage = string.IsNullOrEmpty(value) ? (uint?)null : uint.Parse(value, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
