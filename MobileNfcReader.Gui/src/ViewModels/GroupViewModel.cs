/*
 * One group of the group tree: a name, a parent (ParentId in the Group table, null for the root),
 * its child groups and its linked locks and permissions, which MainViewModel loads.
 */
using MobileNfcReader.Gui.Models;
using System.Collections.Generic;
using System.Linq;

namespace MobileNfcReader.Gui.ViewModels
{
    public class GroupViewModel : ViewModel, IDatastoreObject
    {
        public enum NestDirection
        {
            None,
            Upwards
        }

        public GroupViewModel()
        {
            ChildGroups = new SmartObservableCollection<GroupViewModel>();
            Locks = new SmartObservableCollection<LockViewModel>();
            Permissions = new SmartObservableCollection<PermissionViewModel>();
        }

        #region Properties

        public string Id { get; set; }

        private string BackingFieldName;
        public string Name
        {
            get { return BackingFieldName; }
            set
            {
                if (BackingFieldName == value) return;
                BackingFieldName = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string ParentId { get; set; }

        public GroupViewModel Parent { get; set; }

        public SmartObservableCollection<GroupViewModel> ChildGroups { get; private set; }

        internal SmartObservableCollection<LockViewModel> Locks { get; private set; }

        public SmartObservableCollection<PermissionViewModel> Permissions { get; private set; }

        private bool BackingFieldIsSelected;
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

        #endregion

        #region Methods

        /// <summary>
        /// Whether the permission is linked to this group; Upwards also asks the parent groups.
        /// </summary>
        public bool ContainsPermission(PermissionViewModel permission, NestDirection direction)
        {
            if (Permissions.Contains(permission))
            {
                return true;
            }

            return direction == NestDirection.Upwards && Parent != null && Parent.ContainsPermission(permission, direction);
        }

        /// <summary>
        /// This group and the groups below it.
        /// </summary>
        public IEnumerable<GroupViewModel> SelfAndDescendants()
        {
            return new[] { this }.Concat(ChildGroups.SelectMany(g => g.SelfAndDescendants()));
        }

        /// <summary>
        /// Copies the group (with the same Id) and, if asked, its child groups; the copy of
        /// <paramref name="selected"/> is marked selected.
        /// </summary>
        public GroupViewModel CreateDeepCopy(bool includeChildren, GroupViewModel selected)
        {
            GroupViewModel copy = new GroupViewModel();
            this.CopyTo(copy);
            copy.IsSelected = ReferenceEquals(this, selected);

            if (includeChildren)
            {
                foreach (GroupViewModel childGroup in ChildGroups)
                {
                    GroupViewModel childCopy = childGroup.CreateDeepCopy(true, selected);
                    childCopy.Parent = copy;
                    copy.ChildGroups.Add(childCopy);
                }
            }

            return copy;
        }

        #endregion

        #region IDatastoreObject Methods

        string IDatastoreObject.Table => "Group";

        IReadOnlyDictionary<string, string> IDatastoreObject.GetData()
        {
            return new Dictionary<string, string>
            {
                { nameof(Name), Name },
                { nameof(ParentId), ParentId }
            };
        }

        void IDatastoreObject.SetData(IReadOnlyDictionary<string, string> data)
        {
            if (data.ContainsKey(nameof(Name))) Name = data[nameof(Name)];
            if (data.ContainsKey(nameof(ParentId))) ParentId = string.IsNullOrEmpty(data[nameof(ParentId)]) ? null : data[nameof(ParentId)];
        }

        #endregion
    }
}
