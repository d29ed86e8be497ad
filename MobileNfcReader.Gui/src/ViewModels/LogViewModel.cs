/*
 * One record of a lock's log, stored as a row of Lock_Log. The datastore writes TimeStamp and
 * LockId itself, so the data of this object leaves them out; a row read back brings TimeStamp.
 * FromLogFile reads the records of a log file that the NFC Mobile Tool returns.
 */
using MobileNfcReader.Gui.Models;
using MobileNfcReader.Gui.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;

namespace MobileNfcReader.Gui.ViewModels
{
    internal class LogViewModel : IDatastoreObject
    {
        /// <summary>
        /// Record index (2, big-endian), second, minute, hour, day, day of week, month, year - 2000
        /// (7), action (1), battery voltage in mV (2, big-endian), card UID (10, zeros without a card).
        /// </summary>
        public const int RecordSize = 22;

        public string Id { get; set; }

        public uint RecordIndex { get; set; }

        public DateTime Timestamp { get; set; }

        public byte Action { get; set; }

        /// <summary>
        /// The battery voltage in mV when the record was written; it is not stored with the log.
        /// </summary>
        public uint BatteryVoltage { get; set; }

        /// <summary>
        /// The card UID in spaced hex, or "" for a record without a card.
        /// </summary>
        public string PermissionUid { get; set; }

        public string RecordIndexString
        {
            get { return RecordIndex.ToString(CultureInfo.InvariantCulture); }
        }

        public string ActionString
        {
            get
            {
                switch (Action)
                {
                    case 0: return Resources.LogActionOpened;
                    case 1: return Resources.LogActionRefused;
                    default: return Action.ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        public string PermissionUidDecimal
        {
            get
            {
                IReadOnlyList<byte> uid;
                if (!ViewModel.TryParseString(PermissionUid, out uid, true) || uid.Count == 0)
                {
                    return "";
                }

                return new BigInteger(uid.Reverse().Concat(new byte[] { 0x00 }).ToArray()).ToString(CultureInfo.InvariantCulture);
            }
        }

        public string PermissionName
        {
            get
            {
                if (string.IsNullOrEmpty(PermissionUid))
                {
                    return "";
                }

                PermissionViewModel permission = MainViewModel.Instance.Permissions.FirstOrDefault(p => p.Uid == PermissionUid);
                return permission == null ? "" : permission.FullName;
            }
        }

        public static IReadOnlyList<LogViewModel> FromLogFile(IReadOnlyList<byte> data)
        {
            List<LogViewModel> logs = new List<LogViewModel>();
            for (int offset = 0; offset + RecordSize <= data.Count; offset += RecordSize)
            {
                byte[] uid = data.Skip(offset + 12).Take(10).ToArray();
                logs.Add(new LogViewModel
                {
                    RecordIndex = (uint)((data[offset] << 8) | data[offset + 1]),
                    Timestamp = new DateTime(2000 + data[offset + 8], data[offset + 7], data[offset + 5], data[offset + 4], data[offset + 3], data[offset + 2]),
                    Action = data[offset + 9],
                    BatteryVoltage = (uint)((data[offset + 10] << 8) | data[offset + 11]),
                    PermissionUid = uid.All(b => b == 0) ? "" : ViewModel.ToString(uid)
                });
            }

            return logs;
        }

        #region IDatastoreObject Methods

        string IDatastoreObject.Table => "Lock_Log";

        public IReadOnlyDictionary<string, string> GetData()
        {
            return new Dictionary<string, string>
            {
                { nameof(RecordIndex), RecordIndexString },
                { nameof(Action), Action.ToString(CultureInfo.InvariantCulture) },
                { nameof(PermissionUid), PermissionUid }
            };
        }

        public void SetData(IReadOnlyDictionary<string, string> data)
        {
            string value;
            if (data.TryGetValue(nameof(RecordIndex), out value)) RecordIndex = uint.Parse(value, CultureInfo.InvariantCulture);
            if (data.TryGetValue("TimeStamp", out value)) Timestamp = DateTime.Parse(value, CultureInfo.InvariantCulture);
            if (data.TryGetValue(nameof(Action), out value)) Action = byte.Parse(value, CultureInfo.InvariantCulture);
            if (data.TryGetValue(nameof(PermissionUid), out value)) PermissionUid = value ?? "";
        }

        #endregion
    }
}
