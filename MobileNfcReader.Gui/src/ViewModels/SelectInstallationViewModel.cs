/*
 * Lists installation files in the user data folder, lets the user open one or create a new one,
 * and reports the choice through ChosenInstallation followed by a CloseRequest event. A refresh
 * rebuilds the list from disk, asks the view to focus it through FocusListRequest, and then
 * selects the first entry. The create and open commands are enabled only when their validation
 * passes, and creating also requires admin mode. InitiallyCheckForInstallation lets the caller
 * skip the dialog when zero or one installation exists.
 */
using MobileNfcReader.Gui.Models;
using MobileNfcReader.Gui.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace MobileNfcReader.Gui.ViewModels
{
    class SelectInstallationViewModel : ViewModel
    {
        private List<Installation> BackingFieldInstallationList;
        public List<Installation> InstallationList
        {
            get
            {
                return BackingFieldInstallationList;
            }
            private set
            {
                if (BackingFieldInstallationList == value) { return; }
                BackingFieldInstallationList = value;
                OnPropertyChanged(nameof(InstallationList));
            }
        }

        private string BackingFieldNewInstallationName;
        public string NewInstallationName
        {
            get
            {
                return BackingFieldNewInstallationName;
            }
            set
            {
                if (BackingFieldNewInstallationName == value) return;
                BackingFieldNewInstallationName = value;
                OnPropertyChanged(nameof(NewInstallationName));
            }
        }

        /// <summary>
        /// This stays null until one of the commands runs, and it is set before CloseRequest is
        /// raised so the handler can read it.
        /// </summary>
        public Installation ChosenInstallation { get; private set; }

        private Installation BackingFieldSelectedInstallation;
        public Installation SelectedInstallation
        {
            get
            {
                return BackingFieldSelectedInstallation;
            }
            set
            {
                if (BackingFieldSelectedInstallation == value) return;
                BackingFieldSelectedInstallation = value;
                OnPropertyChanged(nameof(SelectedInstallation));
            }
        }


        public ICommand RefreshInstallationList { get; private set; }
        public ICommand CreateInstallation { get; private set; }
        public ICommand OpenSelectedInstallation { get; private set; }

        public event CloseRequestHandler CloseRequest;
        private void OnCloseRequest()
        {
            if (CloseRequest != null)
                CloseRequest(this, EventArgs.Empty);
        }

        /// <summary>
        /// The view handles this event to give keyboard focus to the installation list after each
        /// refresh.
        /// </summary>
        public delegate void FocusListRequestHandler(SelectInstallationViewModel sender, EventArgs e);
        public event FocusListRequestHandler FocusListRequest;
        private void OnFocusListRequest()
        {
            if (FocusListRequest != null)
                FocusListRequest(this, EventArgs.Empty);
        }

        private void OnRefreshInstallationList()
        {
            // Only the top folder is searched, and every file whose name ends with
            // Installation.SUFFIX becomes one entry.
            string[] installationFiles = Directory.GetFiles(Installation.UserDataPath, @"*" + Installation.SUFFIX, SearchOption.TopDirectoryOnly);

            List<Installation> newInstallationList = new List<Installation>();
            foreach (string installationFile in installationFiles)
                newInstallationList.Add(new Installation(installationFile));

            // A new list object is assigned each time, so the setter's reference check always
            // passes and the change is announced.
            InstallationList = newInstallationList;

            OnFocusListRequest();

            // The first entry is selected, or nothing when the folder has none, so the open
            // command's check sees a current selection.
            if (InstallationList.Count > 0)
                SelectedInstallation = InstallationList[0];
            else
                SelectedInstallation = null;
        }
        
        /// <summary>
        /// A name is valid only if it is non-empty, has no slash or backslash, is not all spaces,
        /// forms a usable path, and does not match an existing file. For example, "   " and "a/b"
        /// are rejected, and so is a name whose file already exists.
        /// </summary>
        private bool ValidateNewInstallationName()
        {
            if (NewInstallationName == null) return false;
            if (NewInstallationName.Length <= 0) return false;

            if (NewInstallationName.Contains('\\') || NewInstallationName.Contains('/')) return false;
            if (NewInstallationName.Count(ch => ch == ' ') == NewInstallationName.Length) return false;

            string newFilePath = "";
            try { newFilePath = System.IO.Path.Combine(Installation.UserDataPath, NewInstallationName + Installation.SUFFIX); } catch { return false; }
            // The FileInfo constructor throws on malformed paths, so a failure here rejects the
            // name.
            try { new FileInfo(newFilePath); } catch { return false; }
            if (File.Exists(newFilePath)) return false;

            return true;
        }

        private bool ValidateSelectedInstallation()
        {
            return (SelectedInstallation != null) && SelectedInstallation.IsValid;
        }

        private void OnCreateInstallation()
        {
            // The path is built the same way as in ValidateNewInstallationName, so the file that
            // was checked is the one created.
            ChosenInstallation = new Installation(Path.Combine(Installation.UserDataPath, NewInstallationName + Installation.SUFFIX));
            OnCloseRequest();
        }

        private void OnOpenSelectedInstallation()
        {
            ChosenInstallation = SelectedInstallation;
            OnCloseRequest();
        }


        public bool IsAdminMode
        {
            get
            {
                return MainViewModel.Instance.IsAdminMode;
            }
        }


        public SelectInstallationViewModel()
        {
            ChosenInstallation = null;


            RefreshInstallationList = new DelegateCommand(() =>
            {
                OnRefreshInstallationList();
            });

            // The first delegate decides whether the command can run and the second runs it.
            CreateInstallation = new DelegateCommand(() =>
            {
                return IsAdminMode && ValidateNewInstallationName();
            }, () =>
            {
                OnCreateInstallation();
            });

            OpenSelectedInstallation = new DelegateCommand(() =>
            {
                return ValidateSelectedInstallation();
            }, () =>
            {
                OnOpenSelectedInstallation();
            });
        }

        /// <summary>
        /// With no installation files this returns a new default Installation, and with exactly one
        /// it returns that one. With several it returns null, so the caller must show this dialog
        /// for the user to choose.
        /// </summary>
        public Installation InitiallyCheckForInstallation()
        {
            OnRefreshInstallationList();

            if (InstallationList.Count == 0)
            {
                return new Installation();
            }
            else if (InstallationList.Count == 1)
            {
                return InstallationList[0];
            }
            
            return null;
        }
    }
}
