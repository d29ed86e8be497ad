/*
 * Edits a single name in a rename dialog, checking it each time it is set and reporting through an
 * event whether the dialog was saved or canceled. The constructor fixes the kind of duplicate
 * check first and then assigns the old name, so that name is checked at once. Every later
 * assignment of NewName rechecks for blank text, semicolons and, depending on RenameOption,
 * duplicates among the names held by the shared ManageAttributesViewModel or
 * ManagePredefinedNamesViewModel instance. Save is enabled only while no errors are recorded, and
 * both commands end by raising CloseRequest.
 */
using MobileNfcReader.Gui.Properties;
using System;
using System.Linq;
using System.Windows.Input;

namespace MobileNfcReader.Gui.ViewModels
{
    public class RenameViewModel : ViewModel
    {
        /// <summary>
        /// Selects which list a new name is checked against; each ExceptSelected variant lets the
        /// name of the currently selected item stand, and Other skips the duplicate check.
        /// </summary>
        public enum RenameOptionType
        {
            CheckForDuplicateCategory,
            CheckForDuplicateCategoryExceptSelected,
            CheckForDuplicateAttribute,
            CheckForDuplicateAttributeExceptSelected,
            CheckForDuplicatePredefinedName,
            CheckForDuplicatePredefinedNameExceptSelected,
            Other
        }

        public RenameViewModel(string oldName, RenameOptionType renameOption)
        {
            // Save is available only while HasErrors is false, so any error recorded by the
            // NewName setter blocks it.
            Save = new DelegateCommand(() => !HasErrors,
                                       () => DoSave());

            Cancel = new DelegateCommand(() => DoCancel());

            // RenameOption must be set before NewName, because the NewName setter reads it to
            // choose the duplicate check for the initial name.
            RenameOption = renameOption;
            NewName = oldName;
        }


        string BackingFieldNewName;
        /// <summary>
        /// Gets or sets the new name
        /// </summary>
        public string NewName
        {
            get { return BackingFieldNewName; }
            set
            {
                if (BackingFieldNewName == value) return;
                // Only one error is recorded per assignment, checked in this order: blank text,
                // then a semicolon, then duplicates; the duplicate checks compare the trimmed text
                // with exact, case-sensitive equality.
                if (string.IsNullOrWhiteSpace(value))
                {
                    SetPropertyError(Resources.ErrorMustNotBeEmpty, nameof(NewName));
                }
                else if (value.Contains(';')) // is not allowed because of SQL-Query issues
                {
                    SetPropertyError(Resources.ErrorMustNotContainSemicolon, nameof(NewName));
                }
                else
                {
                    var noDuplicates = true;
                    // Leading and trailing whitespace is ignored only for the comparison; the
                    // untrimmed value is what gets stored below.
                    var trimmedValue = value.Trim();
                    switch (RenameOption)
                    {
                        case RenameOptionType.CheckForDuplicateCategory:
                            if (ManageAttributesViewModel.Instance.Categories.Any(c => c.Name == trimmedValue))
                            {
                                SetPropertyError(Resources.ErrorDuplicateCategoryName, nameof(NewName));
                                noDuplicates = false;
                            }
                            break;

                        case RenameOptionType.CheckForDuplicateCategoryExceptSelected:
                            // Renaming an existing item may keep its own name once. Example: the
                            // selected category is "A" and the user types "A":
                            // isSameNameAsSelected is true and nameCount is 1, so there is no
                            // error; typing "B" while another category is named "B" gives false
                            // and 1, so the duplicate error is set.
                            var isSameNameAsSelected = ManageAttributesViewModel.Instance.SelectedCategory.Name == trimmedValue;
                            var nameCount = ManageAttributesViewModel.Instance.Categories.Count(c => c.Name == trimmedValue);
                            if ((isSameNameAsSelected && nameCount > 1) ||
                                (!isSameNameAsSelected && nameCount > 0))
                            {
                                SetPropertyError(Resources.ErrorDuplicateCategoryName, nameof(NewName));
                                noDuplicates = false;
                            }
                            break;

                        case RenameOptionType.CheckForDuplicateAttribute:
                            if (ManageAttributesViewModel.Instance.Attributes.Any(a => a.Value == trimmedValue))
                            {
                                SetPropertyError(Resources.ErrorDuplicateAttributeName, nameof(NewName));
                                noDuplicates = false;
                            }
                            break;

                        case RenameOptionType.CheckForDuplicateAttributeExceptSelected:
                            // Same rule as for categories, applied to attribute Values and the
                            // selected attribute.
                            isSameNameAsSelected = ManageAttributesViewModel.Instance.SelectedAttribute.Value == trimmedValue;
                            nameCount = ManageAttributesViewModel.Instance.Attributes.Count(a => a.Value == trimmedValue);
                            if ((isSameNameAsSelected && nameCount > 1) ||
                                (!isSameNameAsSelected && nameCount > 0))
                            {
                                SetPropertyError(Resources.ErrorDuplicateAttributeName, nameof(NewName));
                                noDuplicates = false;
                            }
                            break;

                        case RenameOptionType.CheckForDuplicatePredefinedName:
                            if (ManagePredefinedNamesViewModel.Instance.PredefinedNames.Any(n => n.Name == trimmedValue))
                            {
                                SetPropertyError(Resources.ErrorDuplicatePredefinedName, nameof(NewName));
                                noDuplicates = false;
                            }
                            break;

                        case RenameOptionType.CheckForDuplicatePredefinedNameExceptSelected:
                            // Same rule again, applied to predefined names and the selected
                            // predefined name.
                            isSameNameAsSelected = ManagePredefinedNamesViewModel.Instance.SelectedPredefinedName.Name == trimmedValue;
                            nameCount = ManagePredefinedNamesViewModel.Instance.PredefinedNames.Count(n => n.Name == trimmedValue);
                            if ((isSameNameAsSelected && nameCount > 1) ||
                                (!isSameNameAsSelected && nameCount > 0))
                            {
                                SetPropertyError(Resources.ErrorDuplicatePredefinedName, nameof(NewName));
                                noDuplicates = false;
                            }
                            break;
                    }

                    // Errors are cleared only when the value passed every check, which includes
                    // the Other option, where no list is searched.
                    if (noDuplicates) ClearPropertyErrors(nameof(NewName));
                }

                // The value is stored and announced even when invalid, so the view keeps showing
                // the typed text while the error disables Save.
                BackingFieldNewName = value;
                OnPropertyChanged(nameof(NewName));
            }
        }


        RenameOptionType BackingFieldRenameOption = RenameOptionType.Other;
        /// <summary>
        /// Gets the rename option
        /// </summary>
        public RenameOptionType RenameOption
        {
            get { return BackingFieldRenameOption; }
            private set
            {
                if (BackingFieldRenameOption == value) return;
                BackingFieldRenameOption = value;
                OnPropertyChanged(nameof(RenameOption));
            }
        }

        /// <summary>
        /// Gets the command to save the new name
        /// </summary>
        public ICommand Save { get; private set; }
        /// <summary>
        /// Gets the command to cancel renaming
        /// </summary>
        public ICommand Cancel { get; private set; }

        void DoSave()
        {
            // The argument is isCanceled, so saving passes false and cancel passes true.
            OnCloseRequest(false);
        }
        void DoCancel()
        {
            OnCloseRequest(true);
        }

        /// <summary>
        /// Occurs when the view model wants to close the window
        /// </summary>
        public event Action<bool> CloseRequest;

        void OnCloseRequest(bool isCanceled)
        {
            // Copying the handler to a local first means an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            var handler = CloseRequest;
            if (handler != null) handler(isCanceled);
        }
    }
}
