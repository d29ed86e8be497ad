/*
 * Runs the attribute screen as one shared view model on top of MainViewModel, which holds the
 * categories and attributes and performs the store writes. Initialize loads the categories;
 * picking a category rebuilds Attributes from that category's entries. Each list assignment clears
 * the selection beneath it, so selections reset from categories down to attributes. Rename and add
 * raise ShowRenameDialog and read NewName right after, so the handler must set it, with null
 * meaning cancel, before returning. Renames change the selected object in place and raise the
 * change notifications directly, since the list references stay the same.
 */
using MobileNfcReader.Gui.Models;
using MobileNfcReader.Gui.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MobileNfcReader.Gui.ViewModels
{
    class ManageAttributesViewModel : ViewModel
    {
        #region Fields

        /// <summary>
        /// Taken once from MainViewModel.Instance in the constructor; every list read and every
        /// store write goes through it.
        /// </summary>
        private MainViewModel mainViewModel;

        #endregion // Fields

        #region Events

        public event Action CloseRequest;
        private void OnCloseRequest()
        {
            CloseRequest?.Invoke();
        }

        public event Action<string, RenameViewModel.RenameOptionType> ShowRenameDialog;
        private void OnShowRenameDialog(string oldName, RenameViewModel.RenameOptionType renameTarget)
        {
            ShowRenameDialog?.Invoke(oldName, renameTarget);
        }

        public event Action CategoriesChanged;
        private void OnCategoriesChanged()
        {
            CategoriesChanged?.Invoke();
        }

        public event Action AttributesChanged;
        private void OnAttributesChanged()
        {
            AttributesChanged?.Invoke();
        }

        #endregion // Events

        #region Commands

        public ICommand RenameCategory { get; private set; }
        public ICommand AddAttribute { get; private set; }
        public ICommand DeleteAttribute { get; private set; }
        public ICommand RenameAttribute { get; private set; }
        public ICommand Close { get; private set; }

        private async Task DoRenameCategoryAsync()
        {
            // Request the new name from user
            OnShowRenameDialog(SelectedCategory.Name, RenameViewModel.RenameOptionType.CheckForDuplicateCategoryExceptSelected);
            // Plain string equality; an unchanged name skips the store write, while a change in
            // letter case alone is saved.
            if (NewName == null || NewName == SelectedCategory.Name)
            {
                return;
            }

            // Save the new name
            SelectedCategory.Name = NewName;
            // Awaited before the notifications below, so listeners see the saved state. The
            // category changed in place and Categories still holds the same reference, so its
            // setter would skip notification; PropertyChanged is raised directly instead.
            await mainViewModel.SaveCategoryAsync(SelectedCategory);

            // Update the GUI
            OnPropertyChanged(nameof(Categories));
            OnCategoriesChanged();
        }

        private async Task DoAddAttributeAsync()
        {
            // Request the name from user
            OnShowRenameDialog(Resources.DefaultAttributeName, RenameViewModel.RenameOptionType.CheckForDuplicateAttribute);
            // Null means the dialog was cancelled; nothing is created.
            if (NewName == null)
            {
                return;
            }

            // Creates the attribute under the selected category, which the command's CanExecute
            // keeps non-null; ReloadAttributes then rebuilds the filtered list and clears
            // SelectedAttribute.
            await mainViewModel.CreateAttributeAsync(SelectedCategory, NewName);
            ReloadAttributes();
        }

        private async Task DoDeleteAttributeAsync()
        {
            // Reloads only when the call reports true; otherwise the list is left untouched.
            if (await mainViewModel.DeleteAttribute(SelectedAttribute))
            {
                ReloadAttributes();
            }
        }

        private async Task DoRenameAttributeAsync()
        {
            // Request the new name from user
            OnShowRenameDialog(SelectedAttribute.Value, RenameViewModel.RenameOptionType.CheckForDuplicateAttributeExceptSelected);
            // Same rule as the category rename: cancel or an identical value ends here without a
            // store write.
            if (NewName == null || NewName == SelectedAttribute.Value)
            {
                return;
            }

            // Save the new name
            SelectedAttribute.Value = NewName;
            // Same in-place pattern as the category rename: the Attributes array is not replaced,
            // so notification is raised directly and the selection is kept.
            await mainViewModel.SaveAttributeAsync(SelectedAttribute);

            // Update the GUI
            OnPropertyChanged(nameof(Attributes));
            OnAttributesChanged();
        }

        private void DoClose()
        {
            OnCloseRequest();
        }

        #endregion // Commands

        #region Properties

        /// <summary>
        /// Written by the dialog handler during ShowRenameDialog and read right after; null signals
        /// cancel.
        /// </summary>
        public string NewName { get; set; }

        #region Attributes
        private IEnumerable<AttributeViewModel> BackingFieldAttributes;

        public IEnumerable<AttributeViewModel> Attributes
        {
            get
            {
                return BackingFieldAttributes;
            }
            set
            {
                if (BackingFieldAttributes == value)
                {
                    return;
                }
                BackingFieldAttributes = value;
                // A new list drops the attribute selection, which could point into the old list.
                SelectedAttribute = null;

                OnPropertyChanged(nameof(Attributes));
            }
        }
        #endregion // Attributes

        #region SelectedAttribute
        private AttributeViewModel BackingFieldSelectedAttribute;
        public AttributeViewModel SelectedAttribute
        {
            get
            {
                return BackingFieldSelectedAttribute;
            }
            set
            {
                if (BackingFieldSelectedAttribute == value)
                {
                    return;
                }
                BackingFieldSelectedAttribute = value;

                OnPropertyChanged(nameof(SelectedAttribute));
            }
        }
        #endregion // SelectedAttribute

        #region Categories
        private IEnumerable<CategoryViewModel> BackingFieldCategories;

        public IEnumerable<CategoryViewModel> Categories
        {
            get
            {
                return BackingFieldCategories;
            }
            set
            {
                if (BackingFieldCategories == value)
                {
                    return;
                }
                BackingFieldCategories = value;
                // If a category was selected, clearing it cascades: the SelectedCategory setter
                // calls ReloadAttributes, which sets Attributes to null, and that clears
                // SelectedAttribute.
                SelectedCategory = null;

                OnPropertyChanged(nameof(Categories));
            }
        }
        #endregion // Categories

        #region SelectedCategory
        private CategoryViewModel BackingFieldSelectedCategory;
        public CategoryViewModel SelectedCategory
        {
            get
            {
                return BackingFieldSelectedCategory;
            }
            set
            {
                if (BackingFieldSelectedCategory == value)
                {
                    return;
                }
                BackingFieldSelectedCategory = value;
                // Runs before the SelectedCategory notification, so by the time the view hears of
                // the new category, its attributes are already in place.
                ReloadAttributes();

                OnPropertyChanged(nameof(SelectedCategory));
            }
        }
        #endregion // SelectedCategory

        #endregion // Properties

        #region Constructor

        /// <summary>
        /// Adding and renaming a category need a selected category; deleting and renaming an
        /// attribute need a selected attribute; close can always run.
        /// </summary>
        private ManageAttributesViewModel()
        {
            mainViewModel = MainViewModel.Instance;

            RenameCategory = new DelegateCommand(() => SelectedCategory != null, async () => await DoRenameCategoryAsync());
            AddAttribute = new DelegateCommand(() => SelectedCategory != null, async () => await DoAddAttributeAsync());
            DeleteAttribute = new DelegateCommand(() => SelectedAttribute != null, async () => await DoDeleteAttributeAsync());
            RenameAttribute = new DelegateCommand(() => SelectedAttribute != null, async () => await DoRenameAttributeAsync());
            Close = new DelegateCommand(() => DoClose());
        }

        public void Initialize()
        {
            // Setting categories to null first forces data rebinding
            Categories = null;
            // The null step means this assignment always differs by reference, so the setter
            // notifies even when MainViewModel hands back the same collection as last time.
            Categories = mainViewModel.Categories;
        }

        #endregion // Constructor

        #region Methods

        private void ReloadAttributes()
        {
            if (SelectedCategory != null)
            {
                // Keeps the attributes whose CategoryId matches the selected category's store Id;
                // for Id 3, only entries with CategoryId 3 remain. ToArray builds a new array on
                // every call, so the Attributes setter always sees a new reference, notifies and
                // clears SelectedAttribute.
                Attributes = mainViewModel.Attributes.Where(a => a.CategoryId == ((IDatastoreObject)SelectedCategory).Id).ToArray();
            }
            else
            {
                Attributes = null;
            }

            // Raised after Attributes is set; delete and rename then re-query CanExecute, because
            // the selection was just cleared.
            OnAttributesChanged();

            (DeleteAttribute as DelegateCommand).OnCanExecuteChanged();
            (RenameAttribute as DelegateCommand).OnCanExecuteChanged();
        }

        #endregion // Methods

        #region Singleton implementation

        private static ManageAttributesViewModel BackingFieldInstance;

        /// <summary>
        /// Created on first access and kept afterwards; Initialize has to be called to load the
        /// current categories into it.
        /// </summary>
        public static ManageAttributesViewModel Instance
        {
            get
            {
                if (BackingFieldInstance == null)
                {
                    BackingFieldInstance = new ManageAttributesViewModel();
                }
                return BackingFieldInstance;
            }
        }

        #endregion // Singleton implementation
    }
}
