/*
 * Runs the screen for ready-made names as one shared view model whose commands raise events that
 * the window handles. Add and rename raise ShowRenameDialog and then read NewName at once, so the
 * dialog handler must set NewName before the event call returns, with null meaning cancel. The
 * store-writing helpers await the store call and then replace PredefinedNames with a fresh query.
 * After every completed change, ReloadPredefinedNames tells listeners and makes the command
 * buttons re-check whether they can run. Create and delete clear the selection, so delete and
 * rename stay disabled until the user picks a name again.
 */
using MobileNfcReader.Gui.Properties;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace MobileNfcReader.Gui.ViewModels
{
    class ManagePredefinedNamesViewModel : ViewModel
    {
        #region Fields

        /// <summary>
        /// Holds the current pick; the delete and rename commands can run only while it is not
        /// null.
        /// </summary>
        private PredefinedNameViewModel BackingFieldSelectedPredefinedName;

        #endregion // Fields

        #region Events

        public event Action CloseRequest;
        private void OnCloseRequest()
        {
            CloseRequest?.Invoke();
        }

        /// <summary>
        /// Carries the name to prefill and the duplicate-check mode; the handler is expected to
        /// show the dialog and write its outcome to NewName before returning.
        /// </summary>
        public event Action<string, RenameViewModel.RenameOptionType> ShowRenameDialog;
        private void OnShowRenameDialog(string oldName, RenameViewModel.RenameOptionType renameTarget)
        {
            ShowRenameDialog?.Invoke(oldName, renameTarget);
        }

        public event Action PredefinedNamesChanged;
        private void OnPredefinedNamesChanged()
        {
            PredefinedNamesChanged?.Invoke();
        }
        #endregion // Events

        #region Commands

        public ICommand AddPredefinedName { get; private set; }
        public ICommand DeletePredefinedName { get; private set; }
        public ICommand RenamePredefinedName { get; private set; }
        public ICommand Close { get; private set; }

        private async Task DoAddPredefinedNameAsync()
        {
            // Request the name from user
            OnShowRenameDialog(Resources.DefaultPredefinedName, RenameViewModel.RenameOptionType.CheckForDuplicatePredefinedName);
            // Null means the dialog was cancelled, so nothing is created and no refresh happens.
            if (NewName == null)
            {
                return;
            }

            // The new object gets the entered name before it is written;
            // _CreatePredefinedNameAsync then clears the selection again.
            SelectedPredefinedName = new PredefinedNameViewModel();
            SelectedPredefinedName.Name = NewName;

            // Save the name
            await _CreatePredefinedNameAsync(SelectedPredefinedName, NewName);
            ReloadPredefinedNames();
        }

        private async Task DoDeletePredefinedNameAsync()
        {
            // The helper returns false when the user does not answer Yes; in that case nothing
            // changed and no refresh is needed.
            if (await _DeletePredefinedName(SelectedPredefinedName))
            {
                ReloadPredefinedNames();
            }
        }

        private async Task DoRenamePredefinedNameAsync()
        {
            // Request the new name from user
            OnShowRenameDialog(SelectedPredefinedName.Name, RenameViewModel.RenameOptionType.CheckForDuplicatePredefinedNameExceptSelected);
            // Plain string equality: "Blue" to "blue" counts as a change and is saved, while an
            // identical name skips the store write entirely.
            if (NewName == null || NewName == SelectedPredefinedName.Name)
            {
                return;
            }

            // Save the new name
            SelectedPredefinedName.Name = NewName;
            await _SavePredefinedNameAsync(SelectedPredefinedName);
            ReloadPredefinedNames();
        }

        private void DoClose()
        {
            OnCloseRequest();
        }

        #endregion // Commands

        #region Properties

        /// <summary>
        /// Written by the dialog handler during ShowRenameDialog and read right after; null signals
        /// cancel, and the value stays until the next dialog overwrites it.
        /// </summary>
        public string NewName { get; set; }
        #region PredefinedNames
        /// <summary>
        /// Starts as an empty collection, so bindings never see null before the first load.
        /// </summary>
        private SmartObservableCollection<PredefinedNameViewModel> BackingFieldPredefinedNames = new SmartObservableCollection<PredefinedNameViewModel>();
        public SmartObservableCollection<PredefinedNameViewModel> PredefinedNames
        {
            get
            {
                return BackingFieldPredefinedNames;
            }
            set
            {
                // Reference check: every fresh collection built from the store passes it and
                // notifies the view.
                if (BackingFieldPredefinedNames == value)
                {
                    return;
                }
                BackingFieldPredefinedNames = value;

                OnPropertyChanged(nameof(PredefinedNames));
            }
        }
        #endregion // PredefinedNames

        #region SelectedPredefinedName
        public PredefinedNameViewModel SelectedPredefinedName
        {
            get
            {
                return BackingFieldSelectedPredefinedName;
            }
            set
            {
                if (BackingFieldSelectedPredefinedName == value)
                {
                    return;
                }
                BackingFieldSelectedPredefinedName = value;

                OnPropertyChanged(nameof(SelectedPredefinedName));
            }
        }
        #endregion //SelectedPredefinedName

        #endregion // Properties

        #region MethodsConstructor

        /// <summary>
        /// Private, so Instance is the only way to get an object. Delete and rename can run only
        /// with a selection; add and close can always run.
        /// </summary>
        private ManagePredefinedNamesViewModel()
        {
            AddPredefinedName = new DelegateCommand(async () => await DoAddPredefinedNameAsync());
            DeletePredefinedName = new DelegateCommand(() => SelectedPredefinedName != null, async () => await DoDeletePredefinedNameAsync());
            RenamePredefinedName = new DelegateCommand(() => SelectedPredefinedName != null, async () => await DoRenamePredefinedNameAsync());
            Close = new DelegateCommand(() => DoClose());
        }

        #endregion // MethodsConstructor

        #region Methods

        /// <summary>
        /// Call this method any time a change to predefined names has happened.
        /// </summary>
        private void ReloadPredefinedNames()
        {
            // Listeners hear first; the CanExecuteChanged calls then make bound buttons re-query
            // their predicates, so delete and rename disable once the selection was cleared.
            OnPredefinedNamesChanged();

            (AddPredefinedName as DelegateCommand).OnCanExecuteChanged();
            (DeletePredefinedName as DelegateCommand).OnCanExecuteChanged();
            (RenamePredefinedName as DelegateCommand).OnCanExecuteChanged();
        }

        #endregion // Methods

        #region Singleton implementation

        private static ManagePredefinedNamesViewModel BackingFieldInstance;

        /// <summary>
        /// Created on first access and kept afterwards, so the list and selection stay between uses
        /// of the screen.
        /// </summary>
        public static ManagePredefinedNamesViewModel Instance
        {
            get
            {
                if (BackingFieldInstance == null)
                {
                    BackingFieldInstance = new ManagePredefinedNamesViewModel();
                }
                return BackingFieldInstance;
            }
        }

        #endregion // Singleton implementation

        #region Commands - Common

        /// <summary>
        /// Asks for confirmation first; any answer other than Yes returns false without touching
        /// the store. On Yes it deletes, clears the selection, reloads the whole list from the
        /// store and returns true.
        /// </summary>
        public async Task<bool> _DeletePredefinedName(PredefinedNameViewModel name)
        {
            // Show deletion warning
            if (MessageBox.Show(Resources.MessageDeletePredefinedName, Resources.TitleShort, MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Cancel) != MessageBoxResult.Yes)
            {
                return false;
            }

            // Awaited before the list query, so the reloaded list no longer holds the removed
            // name; Instance below is this same object, since the constructor is private.
            await MainViewModel.Instance.Datastore.DeleteAsync(name);

            // We deleted the predefined name (also the undefined object), therefore we have to deselect it
            SelectedPredefinedName = null;

            // Refresh the predefined names list
            Instance.PredefinedNames = new SmartObservableCollection<PredefinedNameViewModel>(await MainViewModel.Instance.Datastore.GetAsync<PredefinedNameViewModel>());

            return true;
        }

        /// <summary>
        /// Writes the new object, clears the selection and replaces the list with a fresh query
        /// from the store.
        /// </summary>
        public async Task _CreatePredefinedNameAsync(PredefinedNameViewModel name, string value)
        {
            await MainViewModel.Instance.Datastore.CreateAsync(name);

            SelectedPredefinedName = null;

            // Refresh the predefined names list
            Instance.PredefinedNames = new SmartObservableCollection<PredefinedNameViewModel>(await MainViewModel.Instance.Datastore.GetAsync<PredefinedNameViewModel>());
        }

        /// <summary>
        /// Writes the changed object back and replaces the list with a fresh query; unlike create
        /// and delete, the selection is left as it was.
        /// </summary>
        public async Task _SavePredefinedNameAsync(PredefinedNameViewModel name)
        {
            await MainViewModel.Instance.Datastore.SaveAsync(name);

            // Update UI
            Instance.PredefinedNames = new SmartObservableCollection<PredefinedNameViewModel>(await MainViewModel.Instance.Datastore.GetAsync<PredefinedNameViewModel>());
        }

        #endregion // Commands - Common
    }
}
