namespace MobileNfcReader
{
  public enum PacketCommand : int
  {
    /// <summary>
    /// Successfull response of the command sent before
    /// </summary>
    Acknowledge = 0x01,

    /// <summary>
    /// Failed response of the command sent before
    /// </summary>
    /// <remarks>
    /// DATA = [ ERROR_CODE ]
    /// </remarks>
    NotAcknowledge = 0x02,
    KeepAlive = 0x03,
    UserDefined = 0x10,
    OpenFile = 0x11,
    FileHandle = 0x12,
    CloseFile = 0x13,
    ReadFile = 0x14,
    FileData = 0x15,
    WriteFile = 0x16,
    DeleteFile = 0x17,
    CreateDirectory = 0x18,
    DeleteDirectory = 0x19,
    GetLockUids = 0x20,
    LockUid = 0x21,
    FileName = 0x22,
    GetLogs = 0x23,
    SetDateTime = 0x24,
    FormatSdCard = 0x25,
    GetNfcUid = 0x26,
    GetVersions = 0x27,
    GetDeviceName = 0x28,
  }
}
