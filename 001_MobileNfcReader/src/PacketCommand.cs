namespace MobileNfcReader
{
  public enum PacketCommand
  {
    /// <summary>
    /// Successfull response of the command sent before
    /// </summary>
    Acknowledge,

    /// <summary>
    /// Failed response of the command sent before
    /// </summary>
    /// <remarks>
    /// DATA = [ ERROR_CODE ]
    /// </remarks>
    NotAcknowledge,
    SetDateTime,
    GetDateTime,
    GetDeviceSerial,
    OpenFile,
    FileHandle,
    ReadFile,
    FileData,
    CloseFile,
    WriteFile,
    CreateDirectory,
    DeleteDirectory,
    DeleteFile,
    GetLockUids,
    LockUid,
    GetLogs,
    FileName,
    KeepAlive,
    GetNfcUid,
    GetDeviceName,
    GetVersions,
    FormatSdCard
  }
}
