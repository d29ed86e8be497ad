//------------------------------------------------------------------------------
// Strongly typed access to Resources.resx: one property per string, looked up in the current
// Culture (set by App from the saved language).
//------------------------------------------------------------------------------
using System.Globalization;
using System.Resources;

namespace MobileNfcReader.Gui.Properties
{
  internal class Resources
  {
    private static ResourceManager resourceMan;
    private static CultureInfo resourceCulture;

    internal static ResourceManager ResourceManager
    {
      get
      {
        if (resourceMan == null)
        {
          resourceMan = new ResourceManager("MobileNfcReader.Gui.Properties.Resources", typeof(Resources).Assembly);
        }
        return resourceMan;
      }
    }

    internal static CultureInfo Culture
    {
      get { return resourceCulture; }
      set { resourceCulture = value; }
    }

    internal static string TitleShort
    {
      get { return ResourceManager.GetString("TitleShort", resourceCulture); }
    }

    internal static string TitleShort_Ixdabex
    {
      get { return ResourceManager.GetString("TitleShort_Ixdabex", resourceCulture); }
    }

    internal static string TitleShort_Zallevia
    {
      get { return ResourceManager.GetString("TitleShort_Zallevia", resourceCulture); }
    }

    internal static string Error
    {
      get { return ResourceManager.GetString("Error", resourceCulture); }
    }

    internal static string ErrorMultipleAppInstances
    {
      get { return ResourceManager.GetString("ErrorMultipleAppInstances", resourceCulture); }
    }

    internal static string ErrorUnexpectedException
    {
      get { return ResourceManager.GetString("ErrorUnexpectedException", resourceCulture); }
    }

    internal static string ErrorLoggingUnexpectedException
    {
      get { return ResourceManager.GetString("ErrorLoggingUnexpectedException", resourceCulture); }
    }

    internal static string RestartToChangeLanguage
    {
      get { return ResourceManager.GetString("RestartToChangeLanguage", resourceCulture); }
    }

    internal static string WrongPassword
    {
      get { return ResourceManager.GetString("WrongPassword", resourceCulture); }
    }

    internal static string WrongPasswords
    {
      get { return ResourceManager.GetString("WrongPasswords", resourceCulture); }
    }

    internal static string ErrorMustNotBeEmpty
    {
      get { return ResourceManager.GetString("ErrorMustNotBeEmpty", resourceCulture); }
    }

    internal static string ErrorMustNotContainSemicolon
    {
      get { return ResourceManager.GetString("ErrorMustNotContainSemicolon", resourceCulture); }
    }

    internal static string ErrorDuplicateCategoryName
    {
      get { return ResourceManager.GetString("ErrorDuplicateCategoryName", resourceCulture); }
    }

    internal static string ErrorDuplicateAttributeName
    {
      get { return ResourceManager.GetString("ErrorDuplicateAttributeName", resourceCulture); }
    }

    internal static string ErrorDuplicatePredefinedName
    {
      get { return ResourceManager.GetString("ErrorDuplicatePredefinedName", resourceCulture); }
    }

    internal static string InvalidHexValues
    {
      get { return ResourceManager.GetString("InvalidHexValues", resourceCulture); }
    }

    internal static string InvalidPermissionUid
    {
      get { return ResourceManager.GetString("InvalidPermissionUid", resourceCulture); }
    }

    internal static string InvalidDecimalPermissionUID
    {
      get { return ResourceManager.GetString("InvalidDecimalPermissionUID", resourceCulture); }
    }

    internal static string InvalidPermissionFirstName
    {
      get { return ResourceManager.GetString("InvalidPermissionFirstName", resourceCulture); }
    }

    internal static string InvalidPermissionLastName
    {
      get { return ResourceManager.GetString("InvalidPermissionLastName", resourceCulture); }
    }

    internal static string InvalidLockName
    {
      get { return ResourceManager.GetString("InvalidLockName", resourceCulture); }
    }

    internal static string InvalidLockUid
    {
      get { return ResourceManager.GetString("InvalidLockUid", resourceCulture); }
    }

    internal static string InvalidUint
    {
      get { return ResourceManager.GetString("InvalidUint", resourceCulture); }
    }

    internal static string DefaultFirstName
    {
      get { return ResourceManager.GetString("DefaultFirstName", resourceCulture); }
    }

    internal static string DefaultLastName
    {
      get { return ResourceManager.GetString("DefaultLastName", resourceCulture); }
    }

    internal static string DefaultAttributeName
    {
      get { return ResourceManager.GetString("DefaultAttributeName", resourceCulture); }
    }

    internal static string DefaultPredefinedName
    {
      get { return ResourceManager.GetString("DefaultPredefinedName", resourceCulture); }
    }

    internal static string NewLock
    {
      get { return ResourceManager.GetString("NewLock", resourceCulture); }
    }

    internal static string SpecialAttributeNone
    {
      get { return ResourceManager.GetString("SpecialAttributeNone", resourceCulture); }
    }

    internal static string SpecialAttributeAny
    {
      get { return ResourceManager.GetString("SpecialAttributeAny", resourceCulture); }
    }

    internal static string MessageDeletePredefinedName
    {
      get { return ResourceManager.GetString("MessageDeletePredefinedName", resourceCulture); }
    }

    internal static string MessageDeleteAttribute
    {
      get { return ResourceManager.GetString("MessageDeleteAttribute", resourceCulture); }
    }

    internal static string LabelPermissionUid
    {
      get { return ResourceManager.GetString("LabelPermissionUid", resourceCulture); }
    }

    internal static string LabelLastName
    {
      get { return ResourceManager.GetString("LabelLastName", resourceCulture); }
    }

    internal static string LabelFirstName
    {
      get { return ResourceManager.GetString("LabelFirstName", resourceCulture); }
    }

    internal static string LogColumnRecordIndex
    {
      get { return ResourceManager.GetString("LogColumnRecordIndex", resourceCulture); }
    }

    internal static string LogColumnDate
    {
      get { return ResourceManager.GetString("LogColumnDate", resourceCulture); }
    }

    internal static string LogColumnAction
    {
      get { return ResourceManager.GetString("LogColumnAction", resourceCulture); }
    }

    internal static string LogColumnPermissionUid
    {
      get { return ResourceManager.GetString("LogColumnPermissionUid", resourceCulture); }
    }

    internal static string LogColumnPermissionName
    {
      get { return ResourceManager.GetString("LogColumnPermissionName", resourceCulture); }
    }

    internal static string LogActionOpened
    {
      get { return ResourceManager.GetString("LogActionOpened", resourceCulture); }
    }

    internal static string LogActionRefused
    {
      get { return ResourceManager.GetString("LogActionRefused", resourceCulture); }
    }

    internal static string OnImportFailed
    {
      get { return ResourceManager.GetString("OnImportFailed", resourceCulture); }
    }

    internal static string OnImportFailedNoHeader
    {
      get { return ResourceManager.GetString("OnImportFailedNoHeader", resourceCulture); }
    }

    internal static string OnImportFailedColumns
    {
      get { return ResourceManager.GetString("OnImportFailedColumns", resourceCulture); }
    }

    internal static string OnImportFailedInconsistendColumns
    {
      get { return ResourceManager.GetString("OnImportFailedInconsistendColumns", resourceCulture); }
    }

    internal static string OnImportFailedUIDNotInteger
    {
      get { return ResourceManager.GetString("OnImportFailedUIDNotInteger", resourceCulture); }
    }

    internal static string OnImportFailedUIDTooLong
    {
      get { return ResourceManager.GetString("OnImportFailedUIDTooLong", resourceCulture); }
    }

    internal static string OnImportFailedInvalidateData
    {
      get { return ResourceManager.GetString("OnImportFailedInvalidateData", resourceCulture); }
    }

    internal static string OnImportFailedMultipleUid
    {
      get { return ResourceManager.GetString("OnImportFailedMultipleUid", resourceCulture); }
    }

    internal static string ImportPermissionsDone
    {
      get { return ResourceManager.GetString("ImportPermissionsDone", resourceCulture); }
    }

    internal static string ExportDone
    {
      get { return ResourceManager.GetString("ExportDone", resourceCulture); }
    }

    internal static string ExportFailed
    {
      get { return ResourceManager.GetString("ExportFailed", resourceCulture); }
    }

    internal static string NoLockSelected
    {
      get { return ResourceManager.GetString("NoLockSelected", resourceCulture); }
    }

    internal static string NoDeviceFound
    {
      get { return ResourceManager.GetString("NoDeviceFound", resourceCulture); }
    }

    internal static string FormatSdCardPrompt
    {
      get { return ResourceManager.GetString("FormatSdCardPrompt", resourceCulture); }
    }

    internal static string FormatSdCardDone
    {
      get { return ResourceManager.GetString("FormatSdCardDone", resourceCulture); }
    }

    internal static string FormatSdCardFailed
    {
      get { return ResourceManager.GetString("FormatSdCardFailed", resourceCulture); }
    }

    internal static string DownloadFirmwareDone
    {
      get { return ResourceManager.GetString("DownloadFirmwareDone", resourceCulture); }
    }

    internal static string DownloadFirmwareFailed
    {
      get { return ResourceManager.GetString("DownloadFirmwareFailed", resourceCulture); }
    }

    internal static string SelectGroupViewIntro
    {
      get { return ResourceManager.GetString("SelectGroupViewIntro", resourceCulture); }
    }

    internal static string ImportLocksFound
    {
      get { return ResourceManager.GetString("ImportLocksFound", resourceCulture); }
    }

    internal static string ImportLocksReading
    {
      get { return ResourceManager.GetString("ImportLocksReading", resourceCulture); }
    }

    internal static string ImportLocksDone
    {
      get { return ResourceManager.GetString("ImportLocksDone", resourceCulture); }
    }

    internal static string DeviceTypeLegicV01
    {
      get { return ResourceManager.GetString("DeviceTypeLegicV01", resourceCulture); }
    }

    internal static string DeviceTypeLegicV02
    {
      get { return ResourceManager.GetString("DeviceTypeLegicV02", resourceCulture); }
    }

    internal static string DeviceTypeUnknown
    {
      get { return ResourceManager.GetString("DeviceTypeUnknown", resourceCulture); }
    }

    internal static string AutomaticOpeningDisabled
    {
      get { return ResourceManager.GetString("AutomaticOpeningDisabled", resourceCulture); }
    }

    internal static string AutomaticOpeningAfterDelay
    {
      get { return ResourceManager.GetString("AutomaticOpeningAfterDelay", resourceCulture); }
    }

    internal static string AutomaticOpeningOnTime
    {
      get { return ResourceManager.GetString("AutomaticOpeningOnTime", resourceCulture); }
    }

    internal static string LowBatteryNoProtection
    {
      get { return ResourceManager.GetString("LowBatteryNoProtection", resourceCulture); }
    }

    internal static string LowBatteryNoProtectionWithSignal
    {
      get { return ResourceManager.GetString("LowBatteryNoProtectionWithSignal", resourceCulture); }
    }

    internal static string LowBatteryHalfProtection
    {
      get { return ResourceManager.GetString("LowBatteryHalfProtection", resourceCulture); }
    }

    internal static string LowBatteryFullProtection
    {
      get { return ResourceManager.GetString("LowBatteryFullProtection", resourceCulture); }
    }

    internal static string ExternalInputNone
    {
      get { return ResourceManager.GetString("ExternalInputNone", resourceCulture); }
    }

    internal static string ExternalInputOpen
    {
      get { return ResourceManager.GetString("ExternalInputOpen", resourceCulture); }
    }

    internal static string ExternalInputAlarm
    {
      get { return ResourceManager.GetString("ExternalInputAlarm", resourceCulture); }
    }

    internal static string ExternalOutputNone
    {
      get { return ResourceManager.GetString("ExternalOutputNone", resourceCulture); }
    }

    internal static string ExternalOutputOpen
    {
      get { return ResourceManager.GetString("ExternalOutputOpen", resourceCulture); }
    }

    internal static string ExternalOutputAlarm
    {
      get { return ResourceManager.GetString("ExternalOutputAlarm", resourceCulture); }
    }

    internal static string ExternalOutputLowBatt
    {
      get { return ResourceManager.GetString("ExternalOutputLowBatt", resourceCulture); }
    }

    internal static string AlarmResetAuto
    {
      get { return ResourceManager.GetString("AlarmResetAuto", resourceCulture); }
    }

    internal static string AlarmResetNmt
    {
      get { return ResourceManager.GetString("AlarmResetNmt", resourceCulture); }
    }

    internal static string AlarmResetNmtOrUser
    {
      get { return ResourceManager.GetString("AlarmResetNmtOrUser", resourceCulture); }
    }
  }
}
