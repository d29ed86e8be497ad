/*
 * Holds one permission record: a ten-byte UID that can be edited as hex text or as a decimal
 * number, owner names, remarks and per-category attribute links, with a validation error recorded
 * for each property. The Uid and UidDecimal setters each parse their input and write the other's
 * backing field directly, so both views stay in step without calling each other's setter. Several
 * flags and counts are computed from MainViewModel.Instance and only refresh in the UI when the
 * matching Invalidate method is called. IDatastoreObject.GetData and SetData convert the record to
 * and from string pairs, and ValidateData reuses SetData to check stored data.
 */
using MobileNfcReader.Gui.Models;
using MobileNfcReader.Gui.Properties;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Windows.Input;

namespace MobileNfcReader.Gui.ViewModels
{
    public class PermissionViewModel : ViewModel, IDatastoreObject
    {
        string IDatastoreObject.Id { get; set; }

        public ICommand FillUpUid { get; private set; }

        private bool BackingFieldIsSelected;
        public bool IsSelected
        {
            get
            {
                return BackingFieldIsSelected;
            }
            set
            {
                if (BackingFieldIsSelected == value) return;
                BackingFieldIsSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Always reads as false and ignores any value written to it.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return false;
            }
            set
            {
                
            }
        }

        private bool BackingFieldIsVirgin;
        public bool IsVirgin
        {
            get
            {
                return BackingFieldIsVirgin;
            }
            set
            {
                if (BackingFieldIsVirgin == value) return;
                BackingFieldIsVirgin = value;
                OnPropertyChanged(nameof(IsVirgin));
            }
        }

        /// <summary>
        /// This is computed from the shared lock list and raises no change notice of its own, so
        /// whoever changes lock selection or links must call InvalidateIsLinkedLockSelected. It is
        /// false while the groups view is active, and otherwise true if any selected lock lists
        /// this permission.
        /// </summary>
        public bool IsLinkedLockSelected
        {
            get
            {
                if (MainViewModel.Instance.IsGroupsActive) return false;

                foreach (LockViewModel lvm in MainViewModel.Instance.Locks)
                    if (lvm.IsSelected && lvm.Permissions.Contains(this))
                        return true;

                return false;
            }
        }
        public void InvalidateIsLinkedLockSelected()
        {
            OnPropertyChanged(nameof(IsLinkedLockSelected));
        }

        public bool IsLinkedGroupSelected
        {
            get
            {
                // With no group of interest set, no group can be linked, so the result is false.
                GroupViewModel currentGroup = MainViewModel.Instance.CurrentGroupOfInterest;
                if (currentGroup == null) return false;

                return currentGroup.ContainsPermission(this, GroupViewModel.NestDirection.Upwards);
            }
        }
        public void InvalidateIsLinkedGroupSelected()
        {
            OnPropertyChanged(nameof(IsLinkedGroupSelected));
        }

        public string Id
        {
            get
            {
                return ((IDatastoreObject)this).Id;
            }
        }

        public UInt64 IdParsed
        {
            get
            {
                // This throws if the stored Id is null or is not a decimal number that fits in 64
                // bits.
                return UInt64.Parse(((IDatastoreObject)this).Id);
            }
        }

        private string BackingFieldUid;
        public string Uid
        {
            get
            {
                return BackingFieldUid;
            }
            set
            {
                if (BackingFieldUid == value) return;
                BackingFieldUid = value;

                // FilledUpUid starts as the raw text, so after a failed parse it still holds what
                // the user typed.
                FilledUpUid = value;

                IReadOnlyList<byte> uid;
                // The text is padded to 20 hex digits before parsing, so a short entry such as
                // "01" can still yield ten bytes.
                string val = value; FillLeadingZeros(ref val, 20);
                bool result = TryParseString(val, out uid, false);
                if (!result)
                {
                    SetPropertyError(string.Format(Resources.InvalidHexValues, 10), nameof(Uid));
                }
                else if (string.IsNullOrEmpty(value) || (uid.Count != 10))
                {
                    SetPropertyError(string.Format(Resources.InvalidPermissionUid, uid.Count), nameof(Uid));
                }
                else
                {
                    UidBytes = uid;

                    FilledUpUid = ViewModel.ToString(UidBytes);
                    ClearPropertyErrors(nameof(Uid));

                    // The bytes are big-endian, but BigInteger reads little-endian, so they are
                    // reversed. The extra 0x00 keeps the top bit from being read as a sign. For
                    // example, ten bytes ending in 01 FF give 511, and ten FF bytes give a large
                    // positive number instead of -1.
                    BackingFieldUidDecimal = new BigInteger(UidBytes.Reverse().Concat(new byte[] { 0x00 }).ToArray()).ToString();
                    ClearErrors(nameof(UidDecimal));
                    OnPropertyChanged(nameof(UidDecimal));
                }

                OnPropertyChanged(nameof(Uid));
            }
        }

        public IReadOnlyList<byte> UidBytes { get; private set; }



        /// <summary>
        /// The leading "00" stops HexNumber parsing from treating the top bit as a sign, so this is
        /// 2^80 - 1, the largest value ten bytes can hold.
        /// </summary>
        private readonly BigInteger UidDecimalMax = BigInteger.Parse("00ffffffffffffffffffff", NumberStyles.HexNumber);

        private string BackingFieldUidDecimal;
        public string UidDecimal
        {
            get
            {
                return BackingFieldUidDecimal;
            }
            set
            {
                if (BackingFieldUidDecimal == value) return;
                BackingFieldUidDecimal = value;

                BigInteger uidAsBigInteger = 0;
                // NumberStyles.None accepts digits only, so signs, spaces and separators make the
                // parse fail.
                bool parsed = BigInteger.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out uidAsBigInteger);

                if (!parsed || (uidAsBigInteger < 0) || (uidAsBigInteger > UidDecimalMax))
                {
                    SetPropertyError(string.Format(Resources.InvalidDecimalPermissionUID, 0, UidDecimalMax), nameof(UidDecimal));
                }
                else
                {

                    // ToByteArray is little-endian and may add a 0x00 sign byte. Reversing it
                    // gives big-endian order, which the length fix below trims or pads to exactly
                    // ten bytes. For example, 255 gives {FF,00}, which reversed is {00,FF} and is
                    // then padded with eight leading zeros.
                    IReadOnlyList<byte> uidLongVersion = uidAsBigInteger.ToByteArray().Reverse().ToArray();

                    if (uidLongVersion.Count < 10)
                    {
                        List<byte> uidCut = new List<byte>(10 - uidLongVersion.Count);
                        for (int i = 0; i < (10 - uidLongVersion.Count); i++) uidCut.Add(0x00);

                        uidLongVersion = uidCut.Concat(uidLongVersion).ToArray();
                    }
                    else if (uidLongVersion.Count > 10)
                    {
                        // The only byte dropped here is the leading 0x00 sign byte, because values
                        // above UidDecimalMax were already rejected. For example, 2^80 - 1 gives
                        // 11 bytes.
                        uidLongVersion = uidLongVersion.Skip(uidLongVersion.Count - 10).ToArray();
                    }



                    UidBytes = uidLongVersion;
                    FilledUpUid = ToString(UidBytes);
                    ClearPropertyErrors(nameof(UidDecimal));

                    // Writing the backing field instead of Uid skips a second parse, and it keeps
                    // the Uid setter from writing back into UidDecimal.
                    BackingFieldUid = FilledUpUid;
                    ClearErrors(nameof(Uid));
                    OnPropertyChanged(nameof(Uid));
                }

                OnPropertyChanged(nameof(UidDecimal));
            }
        }

        private string FilledUpUid;
        /// <summary>
        /// After a valid entry, FilledUpUid holds the normalized ten-byte text. Assigning it to Uid
        /// replaces a padded or loosely formatted entry with that form.
        /// </summary>
        public void ApplyFilledUpUid()
        {
            this.Uid = FilledUpUid;
        }

        public SmartObservableCollection<GroupViewModel> RelatedGroups { get; private set; }

        private string BackingFieldFirstName;
        public string FirstName
        {
            get
            {
                return BackingFieldFirstName;
            }
            set
            {
                if (BackingFieldFirstName == value) return;
                BackingFieldFirstName = value;

                // The value must not be null, because Contains is called on it. Text that breaks a
                // rule is still stored, with an error attached.
                if (value.Contains(';'))
                {
                    SetPropertyError(Resources.ErrorMustNotContainSemicolon, nameof(FirstName));
                }
                else if (value.Length > 30)
                {
                    SetPropertyError(string.Format(Resources.InvalidPermissionFirstName, 30), nameof(FirstName));
                }
                else
                {
                    ClearPropertyErrors(nameof(FirstName));
                }

                OnPropertyChanged(nameof(FirstName));
                // string.Join treats a null part as empty, so during construction FullName briefly
                // ends with a space until LastName is set.
                this.FullName = string.Join(" ", new string[] { this.FirstName, this.LastName });
            }
        }

        private string BackingFieldLastName;
        public string LastName
        {
            get
            {
                return BackingFieldLastName;
            }
            set
            {
                if (BackingFieldLastName == value) return;
                BackingFieldLastName = value;

                if (value.Contains(';'))
                {
                    SetPropertyError(Resources.ErrorMustNotContainSemicolon, nameof(LastName));
                }
                else if (value.Length > 30)
                {
                    SetPropertyError(string.Format(Resources.InvalidPermissionLastName, 30), nameof(LastName));
                }
                else
                {
                    ClearPropertyErrors(nameof(LastName));
                }

                OnPropertyChanged(nameof(LastName));
                this.FullName = string.Join(" ", new string[] { this.FirstName, this.LastName });
            }
        }

        private string BackingFieldFullName;
        public string FullName
        {
            get
            {
                return BackingFieldFullName;
            }
            private set
            {
                if (BackingFieldFullName == value) return;
                BackingFieldFullName = value;

                OnPropertyChanged(nameof(FullName));
            }
        }

        /// <summary>
        /// Each read scans every lock, and the count is not cached.
        /// </summary>
        public int LinkedLocksCount
        {
            get
            {
                if (MainViewModel.Instance.Locks == null) return 0;
                int count = 0;
                foreach (LockViewModel lvm in MainViewModel.Instance.Locks)
                    if ((lvm.Permissions != null) && lvm.Permissions.Contains(this))
                        count++;
                return count;
            }
        }

        public string LinkedLocksCountText
        {
            get
            {
                // This gives an empty string for zero links, and two spaces plus the count in
                // brackets otherwise, for example "  (3)".
                return (LinkedLocksCount == 0) ? "" : ("  (" + LinkedLocksCount + ")");
            }
        }

        public IndexedProperty<string, AttributeViewModel> SelectedAttributeByCategoryId { get; private set; }
        public Dictionary<string, AttributeViewModel> SelectedAttributes { get; private set; }
        /// <summary>
        /// This reloads attribute links from the datastore and blocks on the asynchronous calls.
        /// Only categories "0", "1" and "2" are read. When one category has several links, the
        /// first is kept and the rest are unlinked in the datastore, so each category keeps at most
        /// one attribute. Links in other categories are left out of SelectedAttributes.
        /// </summary>
        public void ReloadAttributes()
        {
            this.SelectedAttributes.Clear();
            AttributeViewModel[] linkedAttributes = MainViewModel.Instance.Datastore.GetLinkedAsync<AttributeViewModel>(this).Result;

            for (int i = 0; i < 3; i++)
            {
                string categoryId = i.ToString();
                AttributeViewModel[] results = linkedAttributes.Where(att => att.CategoryId == categoryId).ToArray();
                if (results.Length > 1)
                {
                    SelectedAttributes[categoryId] = results[0];
                    for (int j = 1; j < results.Length; j++)
                    {
                        MainViewModel.Instance.Datastore.UnlinkAsync(this, results[j]).Wait();
                    }
                }
                else if (results.Length == 1)
                {
                    SelectedAttributes[categoryId] = results[0];
                }
            }
            OnPropertyChanged(nameof(SelectedAttributeByCategoryId));
        }
        public void InvalidateSelectedAttributes()
        {
            OnPropertiesChanged();
        }

        public void InvalidateLinkedLocksCount()
        {
            // Only the text form is announced, because LinkedLocksCount is read through it.
            OnPropertyChanged(nameof(LinkedLocksCountText));
        }

        private string BackingFieldRemarks;
        public string Remarks
        {
            get
            {
                return BackingFieldRemarks;
            }
            set
            {
                if (BackingFieldRemarks == value) return;
                BackingFieldRemarks = value;
                OnPropertyChanged(nameof(Remarks));
            }
        }

        public PermissionViewModel()
        {
            // The all-zero UID passes validation, so UidBytes, FilledUpUid and UidDecimal ("0")
            // are set from the start.
            this.Uid = "00 00 00 00 00 00 00 00 00 00";
            this.FirstName = Resources.DefaultFirstName;
            this.LastName = Resources.DefaultLastName;
            this.Remarks = string.Empty;

            FillUpUid = new DelegateCommand(() => { Uid = FilledUpUid; });

            SelectedAttributes = new Dictionary<string, AttributeViewModel>();
            // Reading a category with no selection returns AttributeViewModel.NONE. Assigning NONE
            // removes the entry, so the dictionary never stores NONE.
            SelectedAttributeByCategoryId = new IndexedProperty<string, AttributeViewModel>(id =>
            {
                return SelectedAttributes.ContainsKey(id) ? SelectedAttributes[id] : AttributeViewModel.NONE;
            },
            (id, avm) =>
            {
                if (avm == AttributeViewModel.NONE) SelectedAttributes.Remove(id);
                else SelectedAttributes[id] = avm;
            });

            RelatedGroups = new SmartObservableCollection<GroupViewModel>();
        }

        /// <summary>
        /// Remarks and attributes are not included. The Uid entry is FilledUpUid, which is the
        /// normalized text after a valid parse and the raw text otherwise.
        /// </summary>
        IReadOnlyDictionary<string, string> IDatastoreObject.GetData()
        {
            return new Dictionary<string, string>()
            {
                { nameof(Uid), FilledUpUid },
                { nameof(FirstName), this.FirstName },
                { nameof(LastName), this.LastName },
                { nameof(IsVirgin), this.IsVirgin.ToString(CultureInfo.InvariantCulture) }
            };
        }

        void IDatastoreObject.SetData(IReadOnlyDictionary<string, string> data)
        {
            if (data.ContainsKey(nameof(Uid)))
            {
                // ApplyFilledUpUid runs right after, so a stored UID in a loose format is
                // rewritten into normalized form.
                Uid = data[nameof(Uid)];
                ApplyFilledUpUid();
            }
            if (data.ContainsKey(nameof(FirstName))) FirstName = data[nameof(FirstName)];
            if (data.ContainsKey(nameof(LastName))) LastName = data[nameof(LastName)];
            // bool.Parse throws on anything other than "True" or "False", ignoring case and
            // surrounding spaces.
            if (data.ContainsKey(nameof(IsVirgin))) IsVirgin = bool.Parse(data[nameof(IsVirgin)]);

            // This reads and may change attribute links, so a working datastore is needed even
            // when SetData is only used for validation.
            ReloadAttributes();

            OnPropertiesChanged();
        }

        string IDatastoreObject.Table
        {
            get
            {
                return @"Permission";
            }
        }

        /// <summary>
        /// A temporary instance runs the same setters as a real load. Any property error left
        /// behind makes the data invalid, but exceptions from parsing are not caught here.
        /// </summary>
        public static bool ValidateData(IReadOnlyDictionary<string, string> data)
        {
            PermissionViewModel pvm = new PermissionViewModel();
            ((IDatastoreObject)pvm).SetData(data);

            return !pvm.HasErrors;
        }
    }
}
