/*
 * View model for the main window. It keeps the open workspaces in an observable collection and
 * offers commands that add a configuration-file workspace, either new or opened through the
 * AppServices dialogs, or a single set-date/time workspace. Every added workspace has its
 * RequestClose hooked to vm_RequestClose, which unhooks, removes and disposes it. The status bar
 * text changes after each action and raises a property change for binding.
 */
namespace LorvaNo.Tools.DataLogger.ToolSuite.View_Models
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows.Data;
    using System.Windows.Input;
    using LorvaNo.Tools.DataLogger.ToolSuite.Utilities;

    public class MainVM : ViewModelBase
    {
        public MainVM()
        {
            this.DisplayName = "MainVM";
            // Workspaces must exist before any command runs, because each command adds to it.
            Workspaces = new ObservableCollection<WorkspaceVM>();

            StatusBarMessage = "Ready";
        }

        private string _StatusBarMessage = string.Empty;
        public string StatusBarMessage
        {
            get { return _StatusBarMessage; }
            // Raises the change notification on every set, even when the text is unchanged.
            set
            {
                _StatusBarMessage = value;
                FirePropertyChangedEvent("StatusBarMessage");
            }
        }


        public bool ShowStatusBarProgressBar
        {
            get;
            private set;
        }

        #region "New . . . "
        public ICommand CreateNewConfigurationFile
        {
            get
            {
                // Each read of the property builds a new RelayCommand; the command parameter is
                // ignored.
                return new RelayCommand(parm => OnCreateNewConfigurationFile());
            }
        }
        /// <summary>
        /// Creates a new configuration file. 
        /// </summary>
        void OnCreateNewConfigurationFile()
        {
            // An empty path means the dialog was cancelled, and then nothing is created.
            string filePath = this.AppServices.SaveFileDialog(string.Empty, "Northwind Config Files (.mec)|*.mec", ".mec");
            if (!String.IsNullOrEmpty(filePath))
            {
                ConfigurationFileVM cfVM = new ConfigurationFileVM();
                cfVM.CreateNewConfigFile(filePath);
                // RequestClose is hooked before the workspace is added, so a close request can
                // always find and remove it.
                cfVM.RequestClose += this.vm_RequestClose;
                Workspaces.Add(cfVM);
                // Runs after Add, because the default view can make an item current only once the
                // item is in the collection.
                SetActiveWorkspace(cfVM);
                StatusBarMessage = "New configuration file created.";
            }
        }
        #endregion // "New . . . "

        #region "Open . . . "
        /// <summary>
        /// Returns a command that will open a configuration file.
        /// </summary>
        public ICommand OpenConfigurationFile
        {
            get
            {
                return new RelayCommand(parm => OnOpenConfigurationFile());
            }
        }
        /// <summary>
        /// Opens a configuration (*.mec) file.
        /// </summary>
        void OnOpenConfigurationFile()
        {
            // Same sequence as for a new file, but the model is loaded from the chosen path
            // instead of created.
            string filePath = this.AppServices.OpenFileDialog(string.Empty, "Northwind Config Files (.mec)|*.mec", ".mec");
            if (!String.IsNullOrEmpty(filePath))
            {
                ConfigurationFileVM cfVM = new ConfigurationFileVM();
                cfVM.LoadConfigurationFile(filePath);
                cfVM.RequestClose += this.vm_RequestClose;
                Workspaces.Add(cfVM);
                SetActiveWorkspace(cfVM);
                StatusBarMessage = "The configuration file is open.";
            }
        }
        #endregion // "Open . . . "

        #region "SetModuleDateTime . . . "
        /// <summary>
        /// Returns a command that will open the set date/time workspace.
        /// </summary>
        public ICommand SetModuleDateTime
        {
            get
            {
                return new RelayCommand(parm => OnSetModuleDateTime());
            }
        }
        /// <summary>
        /// Opens a dialog box to set the datalogger's date/time.
        /// </summary>
        void OnSetModuleDateTime()
        {
            // Don't open another dialog box if one is already open.
            foreach (ViewModelBase vmb in Workspaces)
            {
                // Compares exact types, so only one SetModuleDateTimeVM can be open at a time; a
                // second request returns and leaves the existing one as it is.
                if (vmb.GetType() == typeof(SetModuleDateTimeVM))
                {
                    return;
                }
            }
            SetModuleDateTimeVM sdtVM = new SetModuleDateTimeVM();
            sdtVM.RequestClose += this.vm_RequestClose;
            Workspaces.Add(sdtVM);
            SetActiveWorkspace(sdtVM);
            // Clears any earlier status message.
            StatusBarMessage = "";

        }
        #endregion // "SetModuleDateTime . . . "

        #region Event handling
        void vm_RequestClose(object sender, EventArgs e)
        {
            // Senders that are not a WorkspaceVM are ignored.
            WorkspaceVM wsVM = sender as WorkspaceVM;
            if (wsVM != null)
            {
                // Unhooks before removing and disposing, so this view model keeps no reference to
                // a closed workspace.
                wsVM.RequestClose -= this.vm_RequestClose;
                Workspaces.Remove(wsVM);
                wsVM.Dispose();
                StatusBarMessage = "Workspace has been removed.";
            }
        }
        #endregion // Event handling

        #region Public Properties
        public ObservableCollection<WorkspaceVM> Workspaces
        {
            get;
            private set;
        }
        #endregion // Public Properties


        #region "Private Utility Functions . . . "
        private void SetActiveWorkspace(WorkspaceVM workspace)
        {
            // CollectionViewSource.GetDefaultView returns the view that bindings to this
            // collection share, so moving its current item selects the workspace in the bound UI.
            ICollectionView collectionView = CollectionViewSource.GetDefaultView(this.Workspaces);
            if (collectionView != null)
            {
                collectionView.MoveCurrentTo(workspace);
            }
        }
        #endregion
    }
}
