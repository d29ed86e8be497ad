//------------------------------------------------------------------------------
// The user settings of Settings.settings: the template lock, the limits, the language and the
// admin password hash.
//------------------------------------------------------------------------------
using System.Configuration;

namespace MobileNfcReader.Gui.Properties
{
  internal sealed partial class Settings : ApplicationSettingsBase
  {
    private static Settings defaultInstance = (Settings)Synchronized(new Settings());

    public static Settings Default
    {
      get { return defaultInstance; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("True")]
    public bool UpgradeRequired
    {
      get { return (bool)this["UpgradeRequired"]; }
      set { this["UpgradeRequired"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string Culture
    {
      get { return (string)this["Culture"]; }
      set { this["Culture"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("1000:vgYtFKbTR+LYa0UFl2GwfgQlcYiXJ7cM:VATC9mFSIJALAMlE1N825WFll4xBMrrb")]
    public string AdminPasswordHash
    {
      get { return (string)this["AdminPasswordHash"]; }
      set { this["AdminPasswordHash"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("1")]
    public int DeviceType
    {
      get { return (int)this["DeviceType"]; }
      set { this["DeviceType"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("0000000000")]
    public string Uid
    {
      get { return (string)this["Uid"]; }
      set { this["Uid"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("New lock")]
    public string Name
    {
      get { return (string)this["Name"]; }
      set { this["Name"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("1")]
    public string DeviceNumber
    {
      get { return (string)this["DeviceNumber"]; }
      set { this["DeviceNumber"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("0")]
    public string EngineRunningDirection
    {
      get { return (string)this["EngineRunningDirection"]; }
      set { this["EngineRunningDirection"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("10")]
    public string EngineRunningTime
    {
      get { return (string)this["EngineRunningTime"]; }
      set { this["EngineRunningTime"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("0")]
    public string Variant
    {
      get { return (string)this["Variant"]; }
      set { this["Variant"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("5")]
    public string RelayTime
    {
      get { return (string)this["RelayTime"]; }
      set { this["RelayTime"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("0")]
    public string Password
    {
      get { return (string)this["Password"]; }
      set { this["Password"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("False")]
    public bool IsReadLogsEnabled
    {
      get { return (bool)this["IsReadLogsEnabled"]; }
      set { this["IsReadLogsEnabled"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("0")]
    public byte AutomaticOpeningFunction
    {
      get { return (byte)this["AutomaticOpeningFunction"]; }
      set { this["AutomaticOpeningFunction"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("0")]
    public string AutomaticOpeningTime
    {
      get { return (string)this["AutomaticOpeningTime"]; }
      set { this["AutomaticOpeningTime"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("0")]
    public string AutomaticOpeningDelay
    {
      get { return (string)this["AutomaticOpeningDelay"]; }
      set { this["AutomaticOpeningDelay"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("False")]
    public bool ActivateOfficeFunction
    {
      get { return (bool)this["ActivateOfficeFunction"]; }
      set { this["ActivateOfficeFunction"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("False")]
    public bool ActivateSound
    {
      get { return (bool)this["ActivateSound"]; }
      set { this["ActivateSound"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("0")]
    public byte LowBatteryFunction
    {
      get { return (byte)this["LowBatteryFunction"]; }
      set { this["LowBatteryFunction"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("0")]
    public byte ExternalInputFunction
    {
      get { return (byte)this["ExternalInputFunction"]; }
      set { this["ExternalInputFunction"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("0")]
    public byte ExternalOutputFunction
    {
      get { return (byte)this["ExternalOutputFunction"]; }
      set { this["ExternalOutputFunction"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("0")]
    public string AlarmReactionTime
    {
      get { return (string)this["AlarmReactionTime"]; }
      set { this["AlarmReactionTime"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("0")]
    public byte AlarmResetFunction
    {
      get { return (byte)this["AlarmResetFunction"]; }
      set { this["AlarmResetFunction"] = value; }
    }

    /// <summary>"" means "not set"; the lock holds it as null.</summary>
    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string Parameter6
    {
      get { return (string)this["Parameter6"]; }
      set { this["Parameter6"] = value; }
    }

    /// <summary>"" means "not set"; the lock holds it as null.</summary>
    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string Parameter7
    {
      get { return (string)this["Parameter7"]; }
      set { this["Parameter7"] = value; }
    }

    /// <summary>"" means "not set"; the lock holds it as null.</summary>
    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string Parameter8
    {
      get { return (string)this["Parameter8"]; }
      set { this["Parameter8"] = value; }
    }

    /// <summary>"" means "not set"; the lock holds it as null.</summary>
    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string Parameter9
    {
      get { return (string)this["Parameter9"]; }
      set { this["Parameter9"] = value; }
    }

    /// <summary>"" means "not set"; the lock holds it as null.</summary>
    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string Parameter10
    {
      get { return (string)this["Parameter10"]; }
      set { this["Parameter10"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("4800")]
    public string BatteryLowLimit
    {
      get { return (string)this["BatteryLowLimit"]; }
      set { this["BatteryLowLimit"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("4500")]
    public string BatteryEmptyLimit
    {
      get { return (string)this["BatteryEmptyLimit"]; }
      set { this["BatteryEmptyLimit"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("False")]
    public bool IsDecimalModeEnabled
    {
      get { return (bool)this["IsDecimalModeEnabled"]; }
      set { this["IsDecimalModeEnabled"] = value; }
    }

    [UserScopedSetting]
    [DefaultSettingValue("1000")]
    public string MaxPermissionsPerLock
    {
      get { return (string)this["MaxPermissionsPerLock"]; }
      set { this["MaxPermissionsPerLock"] = value; }
    }
  }
}
