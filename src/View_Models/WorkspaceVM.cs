using System;
using System.Linq;
using System.Windows.Input;
using LorvaNo.Tools.DataLogger.ToolSuite.Utilities;

namespace LorvaNo.Tools.DataLogger.ToolSuite.View_Models
{
    public abstract class WorkspaceVM : ViewModelBase, IDisposable
    {
        public WorkspaceVM()
        {
            IsDirty = false;
        }

        #region SaveCommand
        //Command to save this particular workspace
        public ICommand SaveCommand
        {
            get
            {
                // A new RelayCommand is built on every get, so the bound control sees a fresh
                // command object each time it reads this property.
                return new RelayCommand(parm => OnSave(), parm => OnOkToSave());
            }
        }

        //Calls on child to do save
        private void OnSave()
        {
            // The dirty flag is cleared only when the derived class reports a successful save; on
            // false the workspace stays dirty and can still be saved.
            if (OnSaving())
                IsDirty = false;
        }

        //Method for Children that derive from us to implement
        protected abstract bool OnSaving();

        //method to determine if it's ok to save
        protected virtual bool OnOkToSave()
        {
            return IsDirty;
        }
        #endregion

        #region CloseCommand
        // Command to close the workspace 
        private EventHandler _RequestClose;
        public event EventHandler RequestClose
        {
            add { _RequestClose += value; }
            remove { _RequestClose -= value; }
        }
        /// <summary>
        /// Runs before RequestClose is raised, so a derived class can release its resources while
        /// listeners are still attached.
        /// </summary>
        protected abstract void OnClosing();

        public ICommand CloseCommand
        {
            get
            {
                return new RelayCommand(parm => OnClose(), parm => OnOkToClose());
            }
        }

        private void OnClose()
        {
            OnClosing();

            if (_RequestClose != null)
            {
                // The event carries null instead of EventArgs.Empty, so handlers must not
                // dereference the arguments.
                _RequestClose(this, null);
            }
        }

        private bool OnOkToClose()
        {
            // A dirty workspace cannot be closed; the user has to save first, because nothing here
            // discards changes.
            return !IsDirty;
        }
        #endregion

        #region Additional Properties
        public bool IsDirty { get; set; }
        #endregion

        #region Dispose Methods
        /// <summary>
        /// Invoked when this object is being removed from the application
        /// and will be subject to garbage collection
        /// </summary>
        public virtual void Dispose()
        {
        }
        #endregion
    }
}
