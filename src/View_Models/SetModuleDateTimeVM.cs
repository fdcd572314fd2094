namespace LorvaNo.Tools.DataLogger.ToolSuite.View_Models
    {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel;
    using System.Windows.Input;
    using LorvaNo.Tools.DataLogger.ToolSuite.Utilities;
    using LorvaNo.Tools.DataLogger.ToolSuite.View_Models.SetDateTime;
    using System.Collections.ObjectModel;
    using System.Windows.Threading;
    using System.Windows;
    using System.Diagnostics.CodeAnalysis;


	/// <summary>
	/// This class contains view model for the SetModuleDateTimevm.
	/// </summary>
    public class SetModuleDateTimeVM : WorkspaceVM
        {
		/// <summary>
		/// The delegate for the updated date and time from the module. 
		/// </summary>
		/// <param name="dateTime">The new date and time.</param>
        private delegate void UpdateDateTimeFromModileDelegate( DateTime dateTime );

		private Dispatcher _Dispather;
		private string _DesiredCommunicationMethod = string.Empty;
		private string _SelectedPort = string.Empty;

        /// <summary>
        /// Initializes a new instance of the SetModuleDateTimeVM class.
        /// </summary>
        public SetModuleDateTimeVM()
            {
			// Captured at construction, so the VM must be created on the UI thread while
			// Application.Current is set. Module events are marshalled back through this
			// dispatcher.
			_Dispather = System.Windows.Application.Current.Dispatcher;
			DisplayName = "Set Module Date/Time";
			// Shown until the first date/time arrives from the module.
			CurrentDateTime = "Unknown";
			AvailablePorts = new ObservableCollection<string>();
			StatusMessage = "Choose the communications method.";
            } // SetModuleDateTimeVM ctor

		/// <summary>
		/// Gets or sets the status message for this form.
		/// </summary>
		public string StatusMessage { get; set; }

		/// <summary>
		/// Gets the available communitcation methods.
		/// </summary>
		public List<string> AvailableCommunicationMethods
			{
			get
				{
				// A new list is built on every read. "CAN" must match the case label in the
				// DesiredCommunicationMethod setter.
				return new List<string>() { "CAN" };
				} // getter
			} // AvailableCommunicationMethods

		/// <summary>
		/// Gets or sets the desired communication method.
		/// </summary>
		public string DesiredCommunicationMethod
			{
			get
				{
				return _DesiredCommunicationMethod;
				} // getter
			set
				{
				// Only a real change resets the port list and transport. Setting the same value
				// again keeps the open connection.
				if ( _DesiredCommunicationMethod != value )
					{
					_DesiredCommunicationMethod = value;
					AvailablePorts.Clear();
					// StatusMessage raises no notification itself, so each assignment is followed
					// by an explicit FirePropertyChangedEvent.
					StatusMessage = "Choose the port.";
					FirePropertyChangedEvent( "StatusMessage" );
					// The previous transport is closed before a new one is created, so at most one
					// is open at a time.
					if ( _SDT != null )
						{
						_SDT.Close();
						_SDT = null;
						} // if _SDT

					switch ( _DesiredCommunicationMethod )
						{
						case "CAN" : _SDT = new SetDateTime.SDTCAN(); break;
						} // switch

					foreach ( var p in _SDT.AvailablePortNames )
						{
						AvailablePorts.Add( p );
						} // foreach p
					} // if changed
				} // setter
			} // DesiredCommunicationMethod

		/// <summary>
		/// Gets or sets the current date time.
		/// </summary>
		public string CurrentDateTime { get; set; }
		
		/// <summary>
        /// Gets or sets the AvailablePorts.
        /// </summary>
		public ObservableCollection<string> AvailablePorts { get; set; }

		/// <summary>
		/// Gets or sets the SelectedPort.
		/// </summary>
		public string SelectedPort
			{
			get
				{
				return _SelectedPort;
				}
			set
				{
				_SelectedPort = value;
				// The value is stored before this check, so clearing the selection also makes
				// IsOkToSetModuleDateTime return false.
				if ( string.IsNullOrEmpty( _SelectedPort ) ) return;
				StatusMessage = "Opening the port...";
				FirePropertyChangedEvent( "StatusMessage" );
				try
					{
					// Subscribing before Open means a date/time sent as soon as the port opens
					// still reaches the handler.
					_SDT.ModuleDateTimeChanged += _SDT_ModuleDateTimeChanged;
					_SDT.Open( _SelectedPort );
					StatusMessage = "Port Open, waiting for date/time....";
					FirePropertyChangedEvent( "StatusMessage" );
					} // try
				catch
					{
					// Any exception from subscribing or opening becomes this status message. _SDT
					// is left in place and the port is cleared, so the commands stay disabled.
					_SelectedPort = string.Empty;
					FirePropertyChangedEvent( "SelectedPort" );
					StatusMessage = "Error - couldn't open the port.";
					FirePropertyChangedEvent( "StatusMessage" );
					} // catch
				} // setter
			} // SelectedPort

		/// <summary>
		/// Gets the command to Set the module clock to the current Zulu date/time.
		/// </summary>
		public ICommand SetModuleDateTimeCurrent
			{
			get
				{
				// A new command is built on every read. CanExecute requires a transport and a
				// selected port.
				return new RelayCommand(
					( parm ) => this.OnSetModuleDateTimeCurrent()
					, ( parm ) => this.IsOkToSetModuleDateTime()
					);
				} // getter
			} // SetModuleDateTimeCurrent

		/// <summary>
		/// Gets the command to Set the module clock to the current GMT date/time minus any timezone offset.
		/// </summary>
		public ICommand SetModuleDateTimeGMT
			{
			get
				{
				return new RelayCommand(
					( parm ) => this.OnSetModuleDateTimeGMT()
					, ( parm ) => this.IsOkToSetModuleDateTime()
					);
				} // getter
			} // SetModuleDateTimeGMT

		/// <summary>
		/// Gets or sets the SDT.
		/// </summary>
		private SetDateTime.ISDT _SDT { get; set; }

		/// <summary>
		/// The event handler for the updated date and time from the module. 
		/// </summary>
		/// <param name="sender">The firing object. </param>
		/// <param name="e">Things to know about the update. </param>
		private void _SDT_ModuleDateTimeChanged( object sender, ModuleDateTimeChangedEventArgs e )
			{
			// The transport may raise this off the UI thread. BeginInvoke queues the update
			// without blocking the caller and passes the DateTime as the single argument.
			_Dispather.BeginInvoke( new UpdateDateTimeFromModileDelegate( OnUPdateDateTimeFromModule ), new object[] { e.CurrentDateTime } );
			} // _SDT_ModuleDateTimeChanged

		/// <summary>
		/// Update to UI with the current date and time from the module.
		/// </summary>
		/// <param name="dateTime">The current date and time from the module. </param>
		private void OnUPdateDateTimeFromModule( DateTime dateTime )
			{
			// Formatted with the current culture. No time zone conversion is applied.
			CurrentDateTime = dateTime.ToString();
			FirePropertyChangedEvent( "CurrentDateTime" );
			} // OnUPdateDateTimeFromModule

		/// <summary>
		/// Set module date time to the current Zulu
		/// </summary>
		private void OnSetModuleDateTimeCurrent()
			{
			lock ( _SDT ) 
				{
				_SDT.SetModuleDateTimeCurrent();
				StatusMessage = "Command sent.";
				FirePropertyChangedEvent( "StatusMessage" );
				} // lock
			} // OnSetModuleDateTimeCurrent

		/// <summary>
		/// Set the module date time to the current GMT time minus any timezone.
		/// </summary>
		private void OnSetModuleDateTimeGMT()
			{
			lock ( _SDT )
				{
				_SDT.SetModuleDateTimeGMT();
				StatusMessage = "Command sent.";
				FirePropertyChangedEvent( "StatusMessage" );
				} // lock
			} // OnSetModuleDateTimeGMT

		/// <summary>
		/// Gets a value indicating if it is ok to set module date and time.
		/// </summary>
		/// <returns>Indicating if it is ok to set module date and time.</returns>
		private bool IsOkToSetModuleDateTime()
			{
			// Checks only that a transport exists and a port name is chosen, not whether Open
			// succeeded.
			return _SDT != null && !string.IsNullOrEmpty( SelectedPort );
			} // IsOkToSetModuleDateTime

		/// <summary>
		/// This is raised when the view controller is being saved.  Here is where to do any "saving" instructions for the VM.
		/// </summary>
		/// <returns>True if successfully saved, false if special handling is needed.</returns>
		protected override bool OnSaving()
			{
			//Not supported for this VM.
			return true;
			} // OnSaving

		/// <summary>
		/// This is raised when the view controller is being closed.  Here is where to do any "closing" instructions for the VM.
		/// </summary>
		protected override void OnClosing()
			{
			FreeTheSDT();
			} // OnClosing

		/// <summary>
		/// This is raised when calling the VMs dispose code
		/// </summary>
		public override void Dispose()
			{
			// Routes through OnClosing. A second call finds _SDT null and does nothing.
			OnClosing();
			} // Dispose

		/// <summary>
		/// Free the SDT
		/// </summary>
		private void FreeTheSDT()
			{
			if ( _SDT != null )
				{
				// Unsubscribes before Close so no further updates are queued to the dispatcher for
				// a freed transport.
				_SDT.ModuleDateTimeChanged -= _SDT_ModuleDateTimeChanged;
				_SDT.Close();
				_SDT = null;
				} // if _stdt
			} // FreeTheSDT

		} // class SetModuleDateTimeVM
    } // namespace
