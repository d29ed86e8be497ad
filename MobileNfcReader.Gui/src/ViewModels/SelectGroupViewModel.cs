/*
 * Backs a dialog for choosing one group from a copy of the main group tree. The constructor stores
 * the initial selection, builds the commands and deep-copies only the first root group of the
 * shared MainViewModel instance into RootGroup. Setting SelectedGroup walks that tree and updates
 * IsSelected on each group. The Select and Cancel commands record IsCanceled before raising
 * CloseWindowRequest, so the caller can read the result afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace MobileNfcReader.Gui.ViewModels
{
    class SelectGroupViewModel : ViewModel
    {
        IEnumerable<GroupViewModel> BackingFieldRootGroup = Enumerable.Empty<GroupViewModel>();
        /// <summary>
        /// Gets or sets the root group
        /// </summary>
        public IEnumerable<GroupViewModel> RootGroup
        {
            get { return BackingFieldRootGroup; }
            set
            {
                if (BackingFieldRootGroup == value) return;
                BackingFieldRootGroup = value;
                OnPropertyChanged(nameof(RootGroup));
            }
        }

        GroupViewModel BackingFieldSelectedGroup;
        /// <summary>
        /// Gets or sets the selected group
        /// </summary>
        public GroupViewModel SelectedGroup
        {
            get { return BackingFieldSelectedGroup; }
            set
            {
                if (BackingFieldSelectedGroup == value) return;
                BackingFieldSelectedGroup = value;

                // Only the first root is walked; while RootGroup is still empty, FirstOrDefault
                // yields null and nothing is marked.
                SelectGroup(RootGroup.FirstOrDefault(), value);

                OnPropertyChanged(nameof(SelectedGroup));
                OnPropertyChanged(nameof(IsGroupSelected));
            }
        }

        /// <summary>
        /// Defaults to true, so a window closed without running Select reads as canceled.
        /// </summary>
        bool BackingFieldIsCanceled = true;
        /// <summary>
        /// Gets or sets whether the selection is canceled
        /// </summary>
        public bool IsCanceled
        {
            get { return BackingFieldIsCanceled; }
            set
            {
                if (BackingFieldIsCanceled == value) return;
                BackingFieldIsCanceled = value;
                OnPropertyChanged(nameof(IsCanceled));
            }
        }

        /// <summary>
        /// Answers, for a given group, whether it is the current SelectedGroup by reference; null
        /// is never reported as selected.
        /// </summary>
        public ReadOnlyIndexedProperty<GroupViewModel, bool> IsGroupSelected { get; private set; }


        public ICommand Select { get; private set; }
        public ICommand Cancel { get; private set; }


        void DoSelect()
        {
            IsCanceled = false;
            OnCloseWindowRequest();
        }
        void DoCancel()
        {
            IsCanceled = true;
            OnCloseWindowRequest();
        }

        /// <summary>
        /// Occurs when the window must be closed
        /// </summary>
        public event Action CloseWindowRequest;
        void OnCloseWindowRequest()
        {
            var handler = CloseWindowRequest;
            if (handler != null) handler();
        }


        /// <summary>
        /// Recursively marks groupToSelect as selected and clears IsSelected on every other group
        /// beneath rootGroup; a null argument on either side leaves the tree untouched.
        /// </summary>
        static void SelectGroup(GroupViewModel rootGroup, GroupViewModel groupToSelect)
        {
            if (rootGroup == null || groupToSelect == null) return;

            rootGroup.IsSelected = rootGroup == groupToSelect;
            foreach (var childGroup in rootGroup.ChildGroups) SelectGroup(childGroup, groupToSelect);
        }


        public SelectGroupViewModel(GroupViewModel initiallySelectedGroup)
        {
            // This runs before RootGroup is filled, so the selection step in the setter finds no
            // tree and marks nothing yet.
            SelectedGroup = initiallySelectedGroup;

            // Select is enabled only once a group is chosen.
            Select = new DelegateCommand(() => SelectedGroup != null,
                                         () => DoSelect());
            Cancel = new DelegateCommand(() => DoCancel());

            IsGroupSelected = new ReadOnlyIndexedProperty<GroupViewModel, bool>(g => g != null && g == SelectedGroup);

            var rootGroup = MainViewModel.Instance.RootGroup.FirstOrDefault();
            if (rootGroup != null)
            {
                var clonedGroup = rootGroup.CreateDeepCopy(true, initiallySelectedGroup);
                RootGroup = new[] { clonedGroup };
            }
        }
    }
}
